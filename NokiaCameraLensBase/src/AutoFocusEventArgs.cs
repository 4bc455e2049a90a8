/*
 * Event data for autofocus notifications, carrying one focus status that is fixed at construction.
 */
using System;

namespace Nokia.CameraLensBase
{
    public class AutoFocusEventArgs : EventArgs
    {
        public enum FocusStatus { Unfocused, Focused, Running, Failed }

        public FocusStatus Status { get; private set; }

        public AutoFocusEventArgs(FocusStatus status)
        {
            this.Status = status;
        }
    }
}

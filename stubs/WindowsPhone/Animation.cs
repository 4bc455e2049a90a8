// Stand-in for the Windows Phone 8 platform: Silverlight storyboards and animations. Plain: no
// timing engine runs.
using System;
using System.Collections.Generic;

namespace System.Windows.Media.Animation
{
    public enum ClockState
    {
        Active = 0,
        Filling = 1,
        Stopped = 2,
    }

    public struct RepeatBehavior
    {
        public bool HasCount { get; set; }

        public double Count { get; set; }
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; set; }
    }

    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public TimeSpan? BeginTime { get; set; }

        public bool AutoReverse { get; set; }

        public RepeatBehavior RepeatBehavior { get; set; }

        public event EventHandler Completed;
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }

    public class EasingDoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }

        public double Value { get; set; }
    }

    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleAnimationUsingKeyFrames()
        {
            KeyFrames = new List<EasingDoubleKeyFrame>();
        }

        public List<EasingDoubleKeyFrame> KeyFrames { get; private set; }
    }

    public class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public void Begin()
        {
        }

        public void Stop()
        {
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public ClockState GetCurrentState()
        {
            return ClockState.Stopped;
        }
    }
}

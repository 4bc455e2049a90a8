/*
 * An exception with no message or extra data of its own, so only its type carries meaning.
 */
using System;

namespace Nokia.CameraLensBase
{
    public class CameraDeviceNotCreatedException : Exception
    {
        public CameraDeviceNotCreatedException()
            : base()
        {
        }
    }
}

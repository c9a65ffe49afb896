// Stand-in for the phone's camera (Microsoft.Devices): a camera that shows nothing and the shutter key, pressed by the host.
using System;

namespace Microsoft.Devices
{
    public class PhotoCamera : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyPressed;
        public static event EventHandler ShutterKeyReleased;

        internal static void RaisePressed()
        {
            if (ShutterKeyPressed != null)
            {
                ShutterKeyPressed(null, EventArgs.Empty);
            }
        }

        internal static void RaiseReleased()
        {
            if (ShutterKeyReleased != null)
            {
                ShutterKeyReleased(null, EventArgs.Empty);
            }
        }
    }
}

using System.Windows;
using System.Windows.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Runtime.InteropServices;

namespace Nokia.CameraLensBase
{
    /// <summary>
    /// Singleton for loading and playing capture sound.
    /// </summary>
    public class CaptureSoundPlayer
    {

        private static CaptureSoundPlayer instancePointer = null;

        private SoundEffect shutterSound = null;

        /// <summary>
        /// Lazy and not locked, so first access from two threads could make two instances.
        /// </summary>
        public static CaptureSoundPlayer Instance
        {
            get
            {
                if (instancePointer == null)
                {
                    instancePointer = new CaptureSoundPlayer();
                }
                return instancePointer;
            }
        }

        protected CaptureSoundPlayer()
        {
        }

        public void SetShutterSound(System.Windows.Resources.StreamResourceInfo stream)
        {

            // remove updating of xna framework in case it has been added:
            CompositionTarget.Rendering -= this.CompositionTarget_Rendering;

            try
            {
                // On failure the previous sound, if any, stays and Play keeps using it.
                shutterSound = SoundEffect.FromStream(stream.Stream);
            }
            catch (SEHException)
            {
                // We'll fail silently incase the SoundFromStream fails for an unexpected reason.
            }

            // Update xna framework immediately after load, then resume update in each frame.
            CompositionTarget.Rendering += this.CompositionTarget_Rendering;
            // XNA sound needs FrameworkDispatcher.Update pumped regularly; this pumps once now and
            // then on every rendered frame.
            FrameworkDispatcher.Update();
        }

        /// <summary>
        /// The event-handler signature lets it be attached straight to an event.
        /// </summary>
        public void Play(object sender, EventArgs e)
        {
            if (shutterSound!=null)
            {
                shutterSound.Play();
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }
    }
}

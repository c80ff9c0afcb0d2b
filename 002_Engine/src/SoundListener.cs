/*
 * Makes DirectSound's 3D listener follow an Object3D. The constructor opens the primary buffer of
 * the shared device with 3D control and copies the listener's current settings. Each Update writes
 * the object's position and orientation into that copy and commits it. The commit also applies the
 * deferred 3D positions that sound effects wrote since the last commit.
 */
using System;
using Microsoft.DirectX.DirectSound;

namespace Engine
{
    public class SoundListener: IDisposable
    {
        /// <summary>
        /// A local copy of the listener settings, changed field by field and written back whole in
        /// Update.
        /// </summary>
        private Listener3DSettings listenerParameters;
        private Listener3D applicationListener;
        private Object3D listener;

        #region public properties

        public virtual Object3D Listener { get { return listener; } set { listener = value; } }

        #endregion

        /// <summary>
        /// The listener lives on the primary buffer of ResourceCenter's DirectSound device, which
        /// Init has already bound to the window.
        /// </summary>
        public SoundListener(IntPtr hwnd)
        {
            BufferDescription desc = new BufferDescription();
            desc.PrimaryBuffer = true;
            desc.Control3D = true;
            Microsoft.DirectX.DirectSound.Buffer primaryBuffer = new Microsoft.DirectX.DirectSound.Buffer(desc, ResourceCenter.Instance().DirectSoundDevice);
            applicationListener = new Listener3D(primaryBuffer);
            listenerParameters = applicationListener.AllParameters;
        }

        /// <summary>
        /// Places the listener 0.05 above the object's translation. With no object attached, it
        /// moves the listener to float.MaxValue on every axis, as far as it can go from every
        /// sound.
        /// </summary>
        public void Update()
        {
            // if listener attached
            if (listener != null)
            {
                // set position
                listenerParameters.Position = listener.Translate + new Microsoft.DirectX.Vector3(0,0.05f,0);
                // orient the camera view
                Microsoft.DirectX.Vector3 originalLookAt = new Microsoft.DirectX.Vector3(0.0f, 0.0f, 1.0f);
                Microsoft.DirectX.Vector3 originalUp = new Microsoft.DirectX.Vector3(0.0f, 1.0f, 0.0f);
                // Front is +Z and top is +Y, each turned by the object's rotation; with an
                // identity rotation they stay (0, 0, 1) and (0, 1, 0).
                listenerParameters.OrientFront = Microsoft.DirectX.Vector3.TransformCoordinate(originalLookAt, listener.Rotation);
                listenerParameters.OrientTop = Microsoft.DirectX.Vector3.TransformCoordinate(originalUp, listener.Rotation);
            }
            else
            {
                // if listener is absent, just set position to infinity
                listenerParameters.Position = new Microsoft.DirectX.Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            }
            // update the parameters
            applicationListener.AllParameters = listenerParameters;
            applicationListener.CommitDeferredSettings();
        }

        public void Dispose()
        {
            applicationListener.Dispose();
        }
    }
}

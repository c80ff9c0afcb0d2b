using System;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX;
using Microsoft.Win32;

namespace Engine
{
    /// <summary>
    /// A 3D positioned sound loaded from a wave file. Its position follows a source object or a
    /// fixed point, chosen by Mode.
    /// </summary>
    public class SoundEffect : IDisposable
    {
        private string fileName;
        private SecondaryBuffer soundBuffer = null;
        private Buffer3D soundBuffer3D = null;
        private static float globalVolume = 1.0f;
        private Object3D source = null;
        private bool looping = false;
        /// <summary>
        /// The frequency range is in Hz. When the two values are equal, as they are by default, the
        /// frequency is never changed.
        /// </summary>
        private int minFreq = 22050;
        private int maxFreq = 22050;
        private float currentFreq = 0;
        private float volume = 1f;
        /// <summary>
        /// These are the two values Mode can take. Mode selects whether Update reads the position
        /// from the source or uses Position as given.
        /// </summary>
        public static uint SourcePosition = 0;
        public static uint AbsolutePosition = 2;
        private uint mode = SourcePosition;
        private Vector3 position;

        #region public properties
        public bool Looping { get { return looping; } set { looping = value; } }
        public int MinFreq { get { return minFreq; } set { minFreq = value; } }
        public int MaxFreq { get { return maxFreq; } set { maxFreq = value; } }

        public uint Mode { get { return mode; } set { mode = value; } }
        public Vector3 Position { get { return position; } set { position = value; } }
        /// <summary>
        /// A fraction in [0, 1] of the MinFreq to MaxFreq range; for example, 0.5 with 22050 to
        /// 44100 gives 33075 Hz.
        /// </summary>
        public float Frequency { 
            get { return currentFreq; }
            set { currentFreq = value; 
                if (currentFreq > 1) currentFreq = 1; 
                if (currentFreq < 0) currentFreq = 0; 
            } 
        }
        /// <summary>
        /// Both distance properties pass straight to the 3D buffer; reading them throws if loading
        /// failed, and setting them then does nothing.
        /// </summary>
        public float MinDistance { get { return soundBuffer3D.MinDistance; } set { if (soundBuffer3D != null) soundBuffer3D.MinDistance = value; } }
        public float MaxDistance { get { return soundBuffer3D.MaxDistance; } set { if (soundBuffer3D != null) soundBuffer3D.MaxDistance = value; } }

        /// <summary>
        /// Volume for all sounds
        /// </summary>
        public static float GlobalVolume 
        { 
            get { return globalVolume; } 
            set { 
                globalVolume = value; 
                // clamp
                if (globalVolume > 1) globalVolume = 1; 
                if (globalVolume < 0) globalVolume = 0;
            } 
        }

        /// <summary>
        /// Volume for single sound
        /// </summary>
        public float Volume { 
            get { return volume; } 
            set { 
                volume = value;
                if (volume > 1) volume = 1;
                if (volume < 0) volume = 0;
            } 
        }

        /// <summary>
        /// Sets the source object, from which the sound originates
        /// </summary>
        public virtual Object3D Source { 
            get { return source; } 
            // A null source disables 3D processing, so Update stops copying the source position.
            // A sound that failed to load only keeps the source.
            set { 
                source = value;
                if (soundBuffer3D == null) return;
                if (source == null) soundBuffer3D.Mode = Mode3D.Disable;
                else soundBuffer3D.Mode = Mode3D.Normal;
            } 
        }
        #endregion

        #region constructor

        public SoundEffect(string fileName)
        {
            this.fileName = fileName;
            LoadFromFile();
        }

        #endregion

        #region methods
        /// <summary>
        /// The buffer is created in software with 3D, frequency and volume control, because Update
        /// sets all three.
        /// </summary>
        private void LoadFromFile()
        {
            // create the description
            BufferDescription desc = new BufferDescription();
            desc.Guid3DAlgorithm = DSoundHelper.Guid3DAlgorithmNoVirtualization;
            desc.Mute3DAtMaximumDistance = true;
            desc.Control3D = true;
            desc.LocateInHardware = false;
            desc.LocateInSoftware = true;
            desc.ControlFrequency = true;
            desc.ControlVolume = true;

            // stop and release the previous buffers if they exist
            if(null != soundBuffer)
            {
                soundBuffer.Stop();
                soundBuffer.SetCurrentPosition(0);
                Dispose();
            }  
            // A creation failure is swallowed and leaves the fields null.
            try
            {
            // create a new sound buffer
            soundBuffer = new SecondaryBuffer(fileName, desc, ResourceCenter.Instance().DirectSoundDevice);
            // create a new 3d sound buffer
            soundBuffer3D = new Buffer3D(soundBuffer);
            }catch{}

            // if the sound buffer cannot be created, check whether the file
            // is of correct format
            if (0 == (WaveFormatTags.Pcm & desc.Format.FormatTag))
            {
                // The format check reads the description after loading, and Dispose swallows its
                // own errors, so a failed load ends here without an exception.
                Dispose();
            }

            if (soundBuffer3D != null)
            {
                // With deferred 3D settings, the positions written in Update take effect only when
                // the listener commits them. A reload keeps following the source, if there is one.
                soundBuffer3D.Deferred = true;
                soundBuffer3D.Mode = source == null ? Mode3D.Disable : Mode3D.Normal;
            }
       }

        /// <summary>
        /// Returns true only when the buffer was lost and has been restored. Restore brings back
        /// the memory but not the sound data, so Play then reloads the file.
        /// </summary>
        private bool RestoreBuffer()
        {
            if (!soundBuffer.Status.BufferLost) return false;

            while (soundBuffer.Status.BufferLost)
                soundBuffer.Restore();

            return true;
        }


        #region sound controls
        public void Play()
        {
            // don't play if already playing or about to play, or if the file failed to load
            if (soundBuffer == null || soundBuffer.Status.Playing && soundBuffer.PlayPosition < 30000) return;

            BufferPlayFlags flags;
            if (looping) flags = BufferPlayFlags.Looping; 
            else flags = BufferPlayFlags.Default;

            try
            {
                if (RestoreBuffer())
                {
                    LoadFromFile();
                    soundBuffer.SetCurrentPosition(0);
                }
                // Volume, frequency and position are applied before every start.
                Update();
                soundBuffer.SetCurrentPosition(0);
                soundBuffer.Play(0, flags);
            }
            catch { }
        }

        public void Stop()
        {
            try
            {
                soundBuffer.Stop();
                soundBuffer.SetCurrentPosition(0);
            }
            catch { }
        }

        public void Update()
        {
            try
            {
                if (soundBuffer != null)
                {
                    // Volume runs from 0 at full loudness down to -5000 at silence. For example,
                    // volume 0.5 with global volume 1 gives -2500.
                    soundBuffer.Volume = (int)(-5000 * (1 - Volume * globalVolume));

                    if (maxFreq - minFreq > 0)
                        soundBuffer.Frequency = minFreq + (int)((maxFreq - minFreq) * currentFreq);
                }

                // An absolute position needs no source, so it turns 3D processing on.
                if (Mode == AbsolutePosition)
                    soundBuffer3D.Mode = Mode3D.Normal;

                // Needs a non-null source whenever 3D is enabled. Otherwise the exception is
                // swallowed and the position is not set.
                if (soundBuffer3D.Mode != Mode3D.Disable && Mode == SourcePosition)
                    Position = source.Translate;

                soundBuffer3D.Position = Position;
            }
            catch { }
        }

        public void Dispose()
        {
            try
            {
                soundBuffer.Dispose();
                soundBuffer = null;
                soundBuffer3D.Dispose();
                soundBuffer3D = null;
            }
            catch { }
        }
        #endregion
        #endregion
    }
}

// Stand-in for Managed DirectX's DirectSound Buffer, BufferStatus and BufferPlayFlags. Nothing is
// played: a buffer keeps its volume and frequency, and a play position that follows real time at
// the buffer's byte rate. A sound that does not loop stops by itself once its length has passed.
using System;
using System.Diagnostics;

namespace Microsoft.DirectX.DirectSound
{
    [Flags]
    public enum BufferPlayFlags
    {
        Default = 0,
        Looping = 1,
    }

    public struct BufferStatus
    {
        private readonly bool playing;
        private readonly bool looping;

        internal BufferStatus(bool playing, bool looping)
        {
            this.playing = playing;
            this.looping = looping;
        }

        public bool Playing { get { return playing; } }
        public bool Looping { get { return looping; } }
        public bool BufferLost { get { return false; } }
    }

    public class Buffer : IDisposable
    {
        private WaveFormat format;
        private int dataLength;
        private int volume;
        private int frequency;          // 0 plays at the format's own rate
        private bool playing;
        private bool looping;
        private int startPosition;      // bytes; where the clock was last started
        private readonly Stopwatch clock = new Stopwatch();

        /// <summary>
        /// A buffer with no data, such as the primary buffer made for the 3D listener.
        /// </summary>
        public Buffer(BufferDescription desc, Device device)
        {
            if (desc == null) throw new ArgumentNullException("desc");
            format = desc.Format;
        }

        internal Buffer()
        {
        }

        internal void SetData(WaveFormat format, int dataLength)
        {
            this.format = format;
            this.dataLength = dataLength;
        }

        public WaveFormat Format { get { return format; } }

        public BufferStatus Status
        {
            get
            {
                CheckEnd();
                return new BufferStatus(playing, playing && looping);
            }
        }

        /// <summary>
        /// Hundredths of a decibel, from 0 (full level) down to -10000 (silence).
        /// </summary>
        public int Volume
        {
            get { return volume; }
            set
            {
                if (value > 0 || value < -10000) throw new ArgumentOutOfRangeException("value", value, "Volume must lie in -10000..0.");
                volume = value;
            }
        }

        /// <summary>
        /// Samples per second; 0 restores the format's own rate, which is also what reads back
        /// until a rate is set.
        /// </summary>
        public int Frequency
        {
            get { return frequency != 0 ? frequency : format.SamplesPerSecond; }
            set
            {
                if (value != 0 && (value < 100 || value > 200000)) throw new ArgumentOutOfRangeException("value", value, "Frequency must be 0 or lie in 100..200000.");
                Restart();
                frequency = value;
            }
        }

        /// <summary>
        /// The play cursor in bytes from the start of the data.
        /// </summary>
        public int PlayPosition
        {
            get
            {
                CheckEnd();
                if (!playing) return startPosition;
                long position = startPosition + ElapsedBytes();
                if (looping) return dataLength > 0 ? (int)(position % dataLength) : 0;
                return (int)position;
            }
        }

        public void Play(int priority, BufferPlayFlags flags)
        {
            CheckEnd();
            Restart();
            playing = true;
            looping = (flags & BufferPlayFlags.Looping) != 0;
            clock.Restart();
        }

        public void Stop()
        {
            Restart();
            playing = false;
            clock.Reset();
        }

        public void SetCurrentPosition(int position)
        {
            if (position < 0 || position > dataLength) throw new ArgumentOutOfRangeException("position", position, "Position lies outside the buffer.");
            CheckEnd();
            startPosition = dataLength > 0 ? position % dataLength : 0;
            if (playing) clock.Restart();
        }

        public void Restore()
        {
        }

        public void Dispose()
        {
            Stop();
        }

        private int BytesPerSecond
        {
            get
            {
                if (frequency == 0) return format.AverageBytesPerSecond;
                if (format.BlockAlign > 0) return frequency * format.BlockAlign;
                if (format.SamplesPerSecond > 0) return (int)((long)format.AverageBytesPerSecond * frequency / format.SamplesPerSecond);
                return format.AverageBytesPerSecond;
            }
        }

        private long ElapsedBytes()
        {
            return (long)(clock.Elapsed.TotalSeconds * BytesPerSecond);
        }

        /// <summary>
        /// Ends a sound that does not loop once it has run past its data.
        /// </summary>
        private void CheckEnd()
        {
            if (playing && !looping && startPosition + ElapsedBytes() >= dataLength)
            {
                playing = false;
                startPosition = 0;
                clock.Reset();
            }
        }

        /// <summary>
        /// Moves the start of the clock to the current position, before the rate or flags change.
        /// </summary>
        private void Restart()
        {
            startPosition = PlayPosition;
            if (playing) clock.Restart();
        }
    }
}

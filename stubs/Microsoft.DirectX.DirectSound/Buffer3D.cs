// Stand-in for Managed DirectX's DirectSound Buffer3D and Mode3D: keeps the 3D settings of a
// sound as they are set; nothing is positioned or attenuated.
using System;

namespace Microsoft.DirectX.DirectSound
{
    public enum Mode3D
    {
        Normal = 0,
        HeadRelative = 1,
        Disable = 2,
    }

    public class Buffer3D : IDisposable
    {
        public Buffer3D(SecondaryBuffer buffer)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            Mode = Mode3D.Normal;
            MinDistance = 1f;
            MaxDistance = 1e9f;
        }

        public bool Deferred { get; set; }
        public Mode3D Mode { get; set; }
        public Vector3 Position { get; set; }
        public float MinDistance { get; set; }
        public float MaxDistance { get; set; }

        public void Dispose()
        {
        }
    }
}

// Stand-in for Managed DirectX's DirectSound Listener3D and Listener3DSettings: keeps the
// listener's settings as they are set and counts the commits of deferred settings.
using System;

namespace Microsoft.DirectX.DirectSound
{
    public struct Listener3DSettings
    {
        public Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 OrientFront { get; set; }
        public Vector3 OrientTop { get; set; }
        public float DistanceFactor { get; set; }
        public float RolloffFactor { get; set; }
        public float DopplerFactor { get; set; }
    }

    public class Listener3D : IDisposable
    {
        private Listener3DSettings settings;
        private int commitCount;

        /// <summary>
        /// The primary buffer is the one made with PrimaryBuffer and Control3D set.
        /// </summary>
        public Listener3D(Buffer primary)
        {
            if (primary == null) throw new ArgumentNullException("primary");
            settings.OrientFront = new Vector3(0f, 0f, 1f);
            settings.OrientTop = new Vector3(0f, 1f, 0f);
            settings.DistanceFactor = 1f;
            settings.RolloffFactor = 1f;
            settings.DopplerFactor = 1f;
        }

        public Listener3DSettings AllParameters
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// How many times CommitDeferredSettings has been called.
        /// </summary>
        public int CommitCount { get { return commitCount; } }

        public void CommitDeferredSettings()
        {
            commitCount++;
        }

        public void Dispose()
        {
        }
    }
}

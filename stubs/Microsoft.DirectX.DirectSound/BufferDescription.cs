// Stand-in for Managed DirectX's DirectSound BufferDescription, WaveFormat, WaveFormatTags and
// DSoundHelper: plain holders of what the engine sets and reads. A SecondaryBuffer made from a
// file writes the file's format into the description's Format.
using System;

namespace Microsoft.DirectX.DirectSound
{
    public enum WaveFormatTags
    {
        Pcm = 1,
        AdPcm = 2,
        IeeeFloat = 3,
    }

    public struct WaveFormat
    {
        public WaveFormatTags FormatTag { get; set; }
        public short Channels { get; set; }
        public int SamplesPerSecond { get; set; }
        public int AverageBytesPerSecond { get; set; }
        public short BlockAlign { get; set; }
        public short BitsPerSample { get; set; }
    }

    public class BufferDescription
    {
        public BufferDescription()
        {
        }

        public WaveFormat Format { get; set; }
        public Guid Guid3DAlgorithm { get; set; }
        public bool Mute3DAtMaximumDistance { get; set; }
        public bool Control3D { get; set; }
        public bool ControlFrequency { get; set; }
        public bool ControlVolume { get; set; }
        public bool LocateInHardware { get; set; }
        public bool LocateInSoftware { get; set; }
        public bool PrimaryBuffer { get; set; }
    }

    public static class DSoundHelper
    {
        // Any fixed value does: nothing here renders 3D sound.
        public static readonly Guid Guid3DAlgorithmNoVirtualization = new Guid("5a1c3a2e-0d3f-4b7e-9c51-3d0a5f0e6b01");
    }
}

// Stand-in for Managed DirectX's Direct3D/D3DX enumerations: only the members the engine and the
// program name (plus the pixel formats a DDS header can be read as).
using System;

namespace Microsoft.DirectX.Direct3D
{
    public enum Format
    {
        Unknown = 0,
        R8G8B8 = 20,
        A8R8G8B8 = 21,
        X8R8G8B8 = 22,
        R5G6B5 = 23,
        X1R5G5B5 = 24,
        A1R5G5B5 = 25,
        A4R4G4B4 = 26,
        R3G3B2 = 27,
        A8 = 28,
        A8R3G3B2 = 29,
        X4R4G4B4 = 30,
        A2B10G10R10 = 31,
        A8B8G8R8 = 32,
        X8B8G8R8 = 33,
        A2R10G10B10 = 35,
        A16B16G16R16 = 36,
        L8 = 50,
        Dxt1 = 0x31545844,
        Dxt2 = 0x32545844,
        Dxt3 = 0x33545844,
        Dxt4 = 0x34545844,
        Dxt5 = 0x35545844,
    }

    [Flags]
    public enum Usage
    {
        None = 0,
        WriteOnly = 0x8,
        Points = 0x40,
        Dynamic = 0x200,
        QueryPostPixelShaderBlending = 0x80000,
    }

    public enum ResourceType
    {
        Texture = 3,
        /// <summary>The same value as Texture, under the name CheckDeviceFormat callers use.</summary>
        Textures = Texture,
        VolumeTexture = 4,
        CubeTexture = 5,
    }

    public enum Pool
    {
        Default = 0,
        Managed = 1,
    }

    /// <summary>The callers pass only D3DX's default, (Filter)(-1).</summary>
    [Flags]
    public enum Filter
    {
    }

    [Flags]
    public enum ShaderFlags
    {
        NotCloneable = 0x800,
    }

    [Flags]
    public enum ClearFlags
    {
        Target = 1,
        ZBuffer = 2,
    }

    [Flags]
    public enum CreateFlags
    {
        PureDevice = 0x10,
        SoftwareVertexProcessing = 0x20,
        HardwareVertexProcessing = 0x40,
    }

    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2,
    }

    public enum Cull
    {
        None = 1,
        CounterClockwise = 3,
    }

    public enum TextureAddress
    {
        Wrap = 1,
        Clamp = 3,
    }

    [Flags]
    public enum LockFlags
    {
        None = 0,
        NoOverwrite = 0x1000,
        Discard = 0x2000,
    }

    [Flags]
    public enum MeshFlags
    {
        SystemMemory = 0x110,
        Managed = 0x220,
        OptimizeCompact = 0x01000000,
        OptimizeAttributeSort = 0x02000000,
        OptimizeVertexCache = 0x04000000,
    }

    /// <summary>Vertex layout bits; the data is laid out in this order: position, normal,
    /// diffuse colour, one texture coordinate pair.</summary>
    [Flags]
    public enum VertexFormats
    {
        Position = 0x2,
        Normal = 0x10,
        Diffuse = 0x40,
        Texture1 = 0x100,
    }

    public enum PrimitiveType
    {
        PointList = 1,
    }

    [Flags]
    public enum SpriteFlags
    {
        None = 0,
    }

    public enum FontWeight
    {
        Normal = 400,
        Bold = 700,
        ExtraBold = 800,
    }

    public enum CharacterSet
    {
        Default = 1,
    }

    public enum Precision
    {
        Default = 0,
    }

    public enum FontQuality
    {
        Default = 0,
    }

    [Flags]
    public enum PitchAndFamily
    {
        DefaultPitch = 0,
        FamilyDoNotCare = 0,
    }

    /// <summary>Left and Top are the defaults (no bit set).</summary>
    [Flags]
    public enum DrawTextFormat
    {
        Left = 0,
        Top = 0,
        Center = 0x1,
        VerticalCenter = 0x4,
        WordBreak = 0x10,
        ExpandTabs = 0x40,
        NoClip = 0x100,
    }
}

// Stand-in for Managed DirectX's Direct3D adapter queries (Manager, Caps) and the description
// types around device creation (PresentParameters, SurfaceDescription). The one adapter is a
// device that has everything the game asks for.
using System;

namespace Microsoft.DirectX.Direct3D
{
    public static class Manager
    {
        public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat,
            Usage usage, ResourceType resourceType, Format checkFormat)
        {
            // Always true in this stub, whatever the adapter, format or usage; Managed DirectX
            // asks the driver and gives false for combinations it lacks.
            return true;
        }

        public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
        {
            return new Caps(adapter, deviceType);
        }
    }

    public struct Caps
    {
        readonly int adapterOrdinal;
        readonly DeviceType deviceType;

        internal Caps(int adapterOrdinal, DeviceType deviceType)
        {
            this.adapterOrdinal = adapterOrdinal;
            this.deviceType = deviceType;
        }

        public int AdapterOrdinal { get { return adapterOrdinal; } }
        public DeviceType DeviceType { get { return deviceType; } }
        public DeviceCaps DeviceCaps { get { return new DeviceCaps(); } }
        public Version VertexShaderVersion { get { return new Version(2, 0); } }
    }

    public struct DeviceCaps
    {
        public bool SupportsHardwareTransformAndLight { get { return true; } }
        public bool SupportsPureDevice { get { return true; } }
    }

    public class PresentParameters
    {
        public bool Windowed;
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
    }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }
}

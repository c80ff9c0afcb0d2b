// Stand-in for the DirectX SDK sample framework's (Microsoft.Samples.DirectX.UtilityToolkit)
// callback types: the interfaces a sample implements, the device event arguments and settings,
// the window message numbers, and the WndProc callback.
using System;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
    public interface IFrameworkCallback
    {
        void OnFrameMove(Device device, double totalTime, float elapsedTime);
        void OnFrameRender(Device device, double totalTime, float elapsedTime);
    }

    public interface IDeviceCreation
    {
        bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat, bool isWindowed);
        void ModifyDeviceSettings(DeviceSettings settings, Caps caps);
    }

    /// <summary>What the device is created from; ModifyDeviceSettings may change it.</summary>
    public class DeviceSettings
    {
        public int AdapterOrdinal;
        public DeviceType DeviceType;
        public CreateFlags BehaviorFlags;
        public PresentParameters PresentParams;
    }

    public class DeviceEventArgs : EventArgs
    {
        public readonly Device Device;
        public readonly SurfaceDescription BackBufferDescription;

        public DeviceEventArgs(Device device, SurfaceDescription backBufferDescription)
        {
            Device = device;
            BackBufferDescription = backBufferDescription;
        }
    }

    public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);

    public delegate IntPtr WndProcCallback(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam,
        IntPtr lParam, ref bool noFurtherProcessing);

    public static class NativeMethods
    {
        public enum WindowMessage : uint
        {
            KeyDown = 0x0100,
            MouseMove = 0x0200,
            LeftButtonDown = 0x0201,
            LeftButtonUp = 0x0202,
        }
    }

    public static class Utility
    {
        /// <summary>Only notes the switch on standard output.</summary>
        public static void DisplaySwitchingToRefWarning(Framework framework, string sampleName)
        {
            Console.WriteLine(sampleName + ": switching to the reference rasterizer.");
        }
    }
}

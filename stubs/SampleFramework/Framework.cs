// Stand-in for the DirectX SDK sample framework's Framework class: a WinForms window that hands
// every message to the WndProc callback, the stand-in Direct3D device made for it (DeviceCreated
// then DeviceReset with the back buffer size), a frame loop calling OnFrameMove and OnFrameRender
// with real times and presenting each frame, and Dispose (DeviceLost, Disposing, window closed,
// loop ended). It needs no MainLoop to be used: CreateWindow, CreateDevice, then Dispose.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
    public class Framework : IDisposable
    {
        const double FrameSeconds = 1.0 / 60;

        FrameworkWindow window;
        Device device;
        IFrameworkCallback frameCallback;
        WndProcCallback wndProcCallback;
        bool handleDefaultHotkeys = true;
        bool windowClosed;
        bool disposed;

        public event DeviceEventHandler DeviceCreated;
        public event DeviceEventHandler DeviceReset;
        public event EventHandler DeviceLost;
        public event EventHandler Disposing;

        /// <summary>The window made by CreateWindow (or by CreateDevice when there was none).</summary>
        public Form Window { get { return window; } }

        /// <summary>The device made by CreateDevice.</summary>
        public Device Device { get { return device; } }

        /// <summary>0 after a normal end.</summary>
        public int ExitCode { get { return 0; } }

        /// <summary>The command line is not read; with handleDefaultHotkeys, Escape closes the window.</summary>
        public void Initialize(bool parseCommandLine, bool handleDefaultHotkeys, bool showMsgBoxOnError)
        {
            this.handleDefaultHotkeys = handleDefaultHotkeys;
        }

        public void SetWndProcCallback(WndProcCallback callback)
        {
            wndProcCallback = callback;
        }

        public void SetCallbackInterface(IFrameworkCallback callback)
        {
            frameCallback = callback;
        }

        public void CreateWindow(string windowTitle)
        {
            if (window != null)
                return;
            window = new FrameworkWindow(this);
            window.Text = windowTitle;
            window.KeyPreview = true;
            window.StartPosition = FormStartPosition.Manual;
            window.Location = Point.Empty;
            window.FormClosed += delegate { windowClosed = true; };
            window.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (handleDefaultHotkeys && e.KeyCode == Keys.Escape)
                    window.Close();
            };
        }

        /// <summary>Asks the callback whether the (one, capable) device is acceptable and lets it
        /// modify the settings, sizes the window's client area to the back buffer (a plain window
        /// even when not windowed), shows it, creates the device, then raises DeviceCreated and
        /// DeviceReset. A size of 0 means 640x480.</summary>
        public void CreateDevice(int adapterOrdinal, bool windowed, int suggestedWidth, int suggestedHeight,
            IDeviceCreation callback)
        {
            if (device != null)
                throw new InvalidOperationException("The device already exists.");
            if (window == null)
                CreateWindow("Direct3D");

            Format format = Format.X8R8G8B8;
            Caps caps = Manager.GetDeviceCaps(adapterOrdinal, DeviceType.Hardware);
            if (callback != null && !callback.IsDeviceAcceptable(caps, format, format, windowed))
                throw new InvalidOperationException("No acceptable Direct3D device.");

            DeviceSettings settings = new DeviceSettings();
            settings.AdapterOrdinal = adapterOrdinal;
            settings.DeviceType = DeviceType.Hardware;
            settings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;
            settings.PresentParams = new PresentParameters();
            settings.PresentParams.Windowed = windowed;
            settings.PresentParams.BackBufferWidth = suggestedWidth > 0 ? suggestedWidth : 640;
            settings.PresentParams.BackBufferHeight = suggestedHeight > 0 ? suggestedHeight : 480;
            settings.PresentParams.BackBufferFormat = format;
            if (callback != null)
                callback.ModifyDeviceSettings(settings, caps);

            SurfaceDescription backBuffer = new SurfaceDescription();
            backBuffer.Width = settings.PresentParams.BackBufferWidth;
            backBuffer.Height = settings.PresentParams.BackBufferHeight;
            window.ClientSize = new Size(backBuffer.Width, backBuffer.Height);
            window.Show();
            Application.DoEvents();

            device = new Device(settings.AdapterOrdinal, settings.DeviceType, window, settings.BehaviorFlags,
                settings.PresentParams);
            if (DeviceCreated != null)
                DeviceCreated(this, new DeviceEventArgs(device, backBuffer));
            if (DeviceReset != null)
                DeviceReset(this, new DeviceEventArgs(device, backBuffer));
        }

        /// <summary>Runs the window's messages and the frames (each at least 1/60 s after the one
        /// before, as when Present waits for the display's refresh) until the window closes or the
        /// framework is disposed; a closed window disposes the framework.</summary>
        public void MainLoop()
        {
            if (window == null || device == null)
                throw new InvalidOperationException("CreateWindow and CreateDevice come before MainLoop.");
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!Ended)
            {
                Application.DoEvents();
                if (Ended)
                    break;

                // Even steps: the game's physics springs depend on the step size, and a short frame
                // right after a long one throws the cars.
                double now = clock.Elapsed.TotalSeconds;
                while (now < last + FrameSeconds)
                {
                    Thread.Sleep(Math.Max(1, (int)((last + FrameSeconds - now) * 1000)));
                    now = clock.Elapsed.TotalSeconds;
                }
                float elapsed = (float)(now - last);
                last = now;
                if (frameCallback != null)
                {
                    frameCallback.OnFrameMove(device, now, elapsed);
                    if (Ended)
                        break;
                    frameCallback.OnFrameRender(device, now, elapsed);
                    if (Ended)
                        break;
                }
                device.Present();
            }
            Dispose();
        }

        /// <summary>Raises DeviceLost then Disposing (when a device was made), releases the device
        /// and closes the window; MainLoop then returns. A second call does nothing.</summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            if (device != null)
            {
                if (DeviceLost != null)
                    DeviceLost(this, EventArgs.Empty);
                if (Disposing != null)
                    Disposing(this, EventArgs.Empty);
                device.Dispose();
            }
            if (window != null && !window.IsDisposed)
            {
                window.Close();
                window.Dispose();
            }
        }

        bool Ended { get { return disposed || windowClosed || window.IsDisposed; } }

        /// <summary>The sample's window: draws no background of its own (the device presents each
        /// frame) and passes every message to the WndProc callback first.</summary>
        class FrameworkWindow : Form
        {
            readonly Framework framework;

            public FrameworkWindow(Framework framework)
            {
                this.framework = framework;
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.UserPaint, true);
                BackColor = Color.Black;
                FormBorderStyle = FormBorderStyle.FixedSingle;
                MaximizeBox = false;
            }

            protected override void WndProc(ref Message m)
            {
                WndProcCallback callback = framework.wndProcCallback;
                if (callback != null)
                {
                    bool noFurtherProcessing = false;
                    IntPtr result = callback(m.HWnd, (NativeMethods.WindowMessage)(uint)m.Msg, m.WParam, m.LParam,
                        ref noFurtherProcessing);
                    if (noFurtherProcessing)
                    {
                        m.Result = result;
                        return;
                    }
                }
                base.WndProc(ref m);
            }
        }
    }
}

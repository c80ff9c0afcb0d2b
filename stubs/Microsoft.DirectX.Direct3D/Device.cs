// Stand-in for Managed DirectX's Direct3D Device: a plain device that renders no 3D. It keeps the
// states it is given, and holds a back buffer (a 32bpp ARGB Bitmap of the presentation size) that
// Clear fills and that Sprite.Draw and Font.DrawText paint into; Present shows it in the window.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public class Device : IDisposable
    {
        readonly Control window;
        Bitmap backBuffer;
        Graphics backBufferGraphics;
        readonly Transforms transform = new Transforms();
        readonly RenderStates renderState = new RenderStates();
        readonly SamplerStates samplerState = new SamplerStates();
        readonly BaseTexture[] textures = new BaseTexture[8];
        VertexBuffer streamSource;
        Material material;
        VertexFormats vertexFormat;
        bool cursorShown = true;
        bool disposed;

        /// <summary>The back buffer takes the presentation size; a size of 0 takes the window's
        /// client size.</summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            PresentParameters presentationParameters)
        {
            window = renderWindow;
            int width = presentationParameters.BackBufferWidth;
            int height = presentationParameters.BackBufferHeight;
            if (width <= 0)
                width = Math.Max(1, renderWindow.ClientSize.Width);
            if (height <= 0)
                height = Math.Max(1, renderWindow.ClientSize.Height);
            backBuffer = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            backBufferGraphics = Graphics.FromImage(backBuffer);
            backBufferGraphics.InterpolationMode = InterpolationMode.Bilinear;
            backBufferGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            backBufferGraphics.Clear(Color.Black);
        }

        /// <summary>The frame being drawn; null once the device is disposed.</summary>
        public Bitmap BackBuffer { get { return backBuffer; } }

        /// <summary>What Sprite and Font paint with; null once the device is disposed.</summary>
        internal Graphics BackBufferGraphics { get { return backBufferGraphics; } }

        public Transforms Transform { get { return transform; } }
        public RenderStates RenderState { get { return renderState; } }
        public SamplerStates SamplerState { get { return samplerState; } }

        public Material Material
        {
            get { return material; }
            set { material = value; }
        }

        public VertexFormats VertexFormat
        {
            get { return vertexFormat; }
            set { vertexFormat = value; }
        }

        public void SetTexture(int stage, BaseTexture texture)
        {
            textures[stage] = texture;
        }

        public BaseTexture GetTexture(int stage)
        {
            return textures[stage];
        }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
            streamSource = streamData;
        }

        /// <summary>Fills the back buffer with the colour (ARGB, drawn opaque).</summary>
        public void Clear(ClearFlags flags, int color, float zdepth, int stencil)
        {
            if (backBufferGraphics != null && (flags & ClearFlags.Target) != 0)
                backBufferGraphics.Clear(Color.FromArgb(255, Color.FromArgb(color)));
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        /// <summary>Paints the back buffer into the window's client area.</summary>
        public void Present()
        {
            if (backBuffer == null || window == null || window.IsDisposed || !window.IsHandleCreated)
                return;
            using (Graphics g = window.CreateGraphics())
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImageUnscaled(backBuffer, 0, 0);
            }
        }

        /// <summary>Shows or hides the cursor over the window; only a change is passed on.</summary>
        public void ShowCursor(bool show)
        {
            if (show == cursorShown || !WindowUsable())
                return;
            try
            {
                if (show)
                    Cursor.Show();
                else
                    Cursor.Hide();
                cursorShown = show;
            }
            catch (Exception)
            {
                // No pointer to act on (e.g. a bare X server): the game goes on without it.
            }
        }

        public void SetCursor(Cursor cursor, bool addWaterMark)
        {
            if (!WindowUsable())
                return;
            try
            {
                window.Cursor = cursor;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Moves the pointer to (x, y) in the window's client area.</summary>
        public void SetCursorPosition(int x, int y, bool updateImmediate)
        {
            if (!WindowUsable() || !window.Visible)
                return;
            try
            {
                Cursor.Position = window.PointToScreen(new Point(x, y));
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            backBufferGraphics.Dispose();
            backBufferGraphics = null;
            backBuffer.Dispose();
            backBuffer = null;
        }

        bool WindowUsable()
        {
            return !disposed && window != null && !window.IsDisposed && window.IsHandleCreated;
        }
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    public class RenderStates
    {
        public Cull CullMode = Cull.CounterClockwise;
        public bool PointSpriteEnable;
        public bool PointScaleEnable;
        public float PointSize = 1;
        public float PointScaleC;
    }

    public class SamplerStates
    {
        readonly Sampler[] samplers = new Sampler[8];

        public Sampler this[int stage]
        {
            get
            {
                if (samplers[stage] == null)
                    samplers[stage] = new Sampler();
                return samplers[stage];
            }
        }
    }

    public class Sampler
    {
        public TextureAddress AddressU = TextureAddress.Wrap;
        public TextureAddress AddressV = TextureAddress.Wrap;
    }
}

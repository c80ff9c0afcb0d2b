// Stand-in for Managed DirectX's D3DX Sprite: Draw paints a texture's source region into the
// device's back buffer with System.Drawing, through Transform taken as a 2D affine transform
// (row vectors: x' = x*M11 + y*M21 + M41, y' = x*M12 + y*M22 + M42), each channel scaled by the
// colour's (so its alpha fades the image).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Microsoft.DirectX.Direct3D
{
    public class Sprite : IDisposable
    {
        readonly Device device;
        Matrix transform = Matrix.Identity;
        bool disposed;

        public Sprite(Device device)
        {
            this.device = device;
        }

        public Matrix Transform
        {
            get { return transform; }
            set { transform = value; }
        }

        public void Begin(SpriteFlags flags)
        {
        }

        public void End()
        {
        }

        /// <summary>Paints srcRectangle of the texture (the whole texture when empty) with its
        /// corner at position - center. The colour scales each channel: white draws the texture as
        /// it is, a lower alpha fades it. A missing or disposed texture, an empty region or a
        /// transparent colour draws nothing.</summary>
        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, Color color)
        {
            Graphics g = device.BackBufferGraphics;
            if (disposed || g == null || srcTexture == null || srcTexture.Bitmap == null)
                return;
            Bitmap bitmap = srcTexture.Bitmap;
            Rectangle src = srcRectangle.IsEmpty ? new Rectangle(0, 0, bitmap.Width, bitmap.Height) : srcRectangle;
            if (src.Width <= 0 || src.Height <= 0 || color.A == 0 || Flattens(transform))
                return;

            // The corners go through the transform here: libgdiplus ignores the world transform
            // when drawing an image to points.
            float left = position.X - center.X, top = position.Y - center.Y;
            PointF[] corners = { Apply(left, top), Apply(left + src.Width, top), Apply(left, top + src.Height) };
            bool plainCopy = transform.M11 == 1 && transform.M22 == 1 && transform.M12 == 0 && transform.M21 == 0;
            g.InterpolationMode = plainCopy ? InterpolationMode.NearestNeighbor : InterpolationMode.Bilinear;
            g.ResetTransform();
            // libgdiplus also misdraws a source region smaller than the image, so such a region is
            // drawn from its own copy.
            if (color.ToArgb() == Color.White.ToArgb() && src == new Rectangle(0, 0, bitmap.Width, bitmap.Height))
                g.DrawImage(bitmap, corners, src, GraphicsUnit.Pixel);
            else
                g.DrawImage(srcTexture.Tinted(src, color), corners, new Rectangle(Point.Empty, src.Size), GraphicsUnit.Pixel);
        }

        public void OnLostDevice()
        {
        }

        public void OnResetDevice()
        {
        }

        public void Dispose()
        {
            disposed = true;
        }

        PointF Apply(float x, float y)
        {
            return new PointF(x * transform.M11 + y * transform.M21 + transform.M41,
                x * transform.M12 + y * transform.M22 + transform.M42);
        }

        /// <summary>The 2D part of a Direct3D matrix; null when it flattens everything.</summary>
        internal static System.Drawing.Drawing2D.Matrix ToGdi(Matrix m)
        {
            if (Flattens(m))
                return null;
            return new System.Drawing.Drawing2D.Matrix(m.M11, m.M12, m.M21, m.M22, m.M41, m.M42);
        }

        /// <summary>Whether the 2D part maps everything onto a line or a point, or is not a number:
        /// nothing would show, and System.Drawing refuses such a transform.</summary>
        static bool Flattens(Matrix m)
        {
            float determinant = m.M11 * m.M22 - m.M12 * m.M21;
            return float.IsNaN(determinant) || float.IsInfinity(determinant) || Math.Abs(determinant) < 1e-6f
                || float.IsNaN(m.M41) || float.IsNaN(m.M42) || float.IsInfinity(m.M41) || float.IsInfinity(m.M42);
        }
    }
}

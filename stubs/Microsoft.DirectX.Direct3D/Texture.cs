// Stand-in for Managed DirectX's Direct3D texture types. A Texture holds its top-level image as a
// Bitmap that Sprite paints; cube and volume textures hold no pixels (their loader only checks the
// DDS header).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Microsoft.DirectX.Direct3D
{
    public abstract class BaseTexture : IDisposable
    {
        bool disposed;

        public bool Disposed { get { return disposed; } }

        public virtual void Dispose()
        {
            disposed = true;
        }
    }

    public class Texture : BaseTexture
    {
        Bitmap bitmap;
        Bitmap tinted;
        Rectangle tintedRegion;
        Color tintedColor;

        internal Texture(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        /// <summary>The image Sprite paints; null once disposed.</summary>
        internal Bitmap Bitmap { get { return bitmap; } }

        /// <summary>The region with each channel scaled by the colour's. The last one asked for is
        /// kept, since a sprite is usually drawn with the same colour frame after frame and
        /// libgdiplus's colour matrix is slow.</summary>
        internal Bitmap Tinted(Rectangle region, Color color)
        {
            if (tinted != null && region == tintedRegion && color.ToArgb() == tintedColor.ToArgb())
                return tinted;
            if (tinted != null)
                tinted.Dispose();
            tinted = new Bitmap(region.Width, region.Height, PixelFormat.Format32bppArgb);
            tintedRegion = region;
            tintedColor = color;
            using (Graphics g = Graphics.FromImage(tinted))
            using (ImageAttributes scale = new ImageAttributes())
            {
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix00 = color.R / 255f;
                matrix.Matrix11 = color.G / 255f;
                matrix.Matrix22 = color.B / 255f;
                matrix.Matrix33 = color.A / 255f;
                scale.SetColorMatrix(matrix);
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImage(bitmap, new Rectangle(0, 0, region.Width, region.Height), region.X, region.Y,
                    region.Width, region.Height, GraphicsUnit.Pixel, scale);
            }
            return tinted;
        }

        public override void Dispose()
        {
            if (bitmap != null)
                bitmap.Dispose();
            if (tinted != null)
                tinted.Dispose();
            bitmap = tinted = null;
            base.Dispose();
        }
    }

    public class CubeTexture : BaseTexture
    {
        internal CubeTexture()
        {
        }
    }

    public class VolumeTexture : BaseTexture
    {
        internal VolumeTexture()
        {
        }
    }

    public struct ImageInformation
    {
        public int Width;
        public int Height;
        public Format Format;
    }
}

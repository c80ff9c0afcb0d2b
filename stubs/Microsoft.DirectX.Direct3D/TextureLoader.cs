// Stand-in for Managed DirectX's D3DX TextureLoader: reads image files for real. A DDS file gives
// its size and pixel format from its header, and its top-level pixels (uncompressed RGB/alpha/
// luminance formats and DXT1-5); .bmp/.jpg/.png go through System.Drawing. A missing or unreadable
// file throws, as D3DX does.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
    public static class TextureLoader
    {
        public static ImageInformation ImageInformationFromFile(string srcFile)
        {
            byte[] data = File.ReadAllBytes(FilePath.Local(srcFile));
            ImageInformation info = new ImageInformation();
            if (DdsImage.IsDds(data))
            {
                DdsImage dds = new DdsImage(data);
                info.Width = dds.Width;
                info.Height = dds.Height;
                info.Format = dds.Format;
            }
            else
            {
                using (MemoryStream stream = new MemoryStream(data))
                using (Bitmap bitmap = new Bitmap(stream))
                {
                    info.Width = bitmap.Width;
                    info.Height = bitmap.Height;
                    info.Format = FormatOf(bitmap.PixelFormat);
                }
            }
            return info;
        }

        /// <summary>A width and height above 0 that differ from the image's scale the image to
        /// them; 0 or -1 keep the file's size.</summary>
        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels,
            Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            byte[] data = File.ReadAllBytes(FilePath.Local(srcFile));
            Bitmap bitmap = DdsImage.IsDds(data) ? new DdsImage(data).Decode() : ReadBitmap(data);
            if (width > 0 && height > 0 && (width != bitmap.Width || height != bitmap.Height))
            {
                Bitmap scaled = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(scaled))
                {
                    g.InterpolationMode = InterpolationMode.Bilinear;
                    g.DrawImage(bitmap, new Rectangle(0, 0, width, height));
                }
                bitmap.Dispose();
                bitmap = scaled;
            }
            return new Texture(bitmap);
        }

        /// <summary>Checks the file's DDS header; the texture holds no pixels.</summary>
        public static CubeTexture FromCubeFile(Device device, string srcFile, int size, int mipLevels,
            Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            new DdsImage(File.ReadAllBytes(FilePath.Local(srcFile)));
            return new CubeTexture();
        }

        /// <summary>Checks the file's DDS header; the texture holds no pixels.</summary>
        public static VolumeTexture FromVolumeFile(Device device, string srcFile, int width, int height,
            int depth, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter,
            int colorKey)
        {
            new DdsImage(File.ReadAllBytes(FilePath.Local(srcFile)));
            return new VolumeTexture();
        }

        /// <summary>Decodes a .bmp/.jpg/.png from memory into a 32bpp ARGB copy (Image.FromFile
        /// would keep the file open and ignores MONO_IOMAP).</summary>
        static Bitmap ReadBitmap(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (Bitmap decoded = new Bitmap(stream))
            {
                Bitmap copy = new Bitmap(decoded.Width, decoded.Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(copy))
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.DrawImage(decoded, new Rectangle(0, 0, decoded.Width, decoded.Height));
                }
                return copy;
            }
        }

        static Format FormatOf(PixelFormat pixelFormat)
        {
            if (Image.IsAlphaPixelFormat(pixelFormat))
                return Format.A8R8G8B8;
            if (pixelFormat == PixelFormat.Format24bppRgb)
                return Format.R8G8B8;
            return Format.X8R8G8B8;
        }
    }
}

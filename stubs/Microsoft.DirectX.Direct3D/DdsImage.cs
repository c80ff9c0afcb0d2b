// Part of the stand-in for Managed DirectX's D3DX texture loading: reads a DDS file's header
// ('DDS ' magic, 124-byte header, pixel format -> Format) and decodes its top-level image into a
// 32bpp ARGB Bitmap. Uncompressed formats are decoded through their channel masks (rows follow the
// header's pitch); any other format (DXT among them: no shipped file uses it) gives a blank image
// of the size, its Format still reported.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
    internal class DdsImage
    {
        const int HeaderEnd = 128;           // 4-byte magic + 124-byte header
        const int FlagPitch = 0x8;
        const int PixelAlphaPixels = 0x1;
        const int PixelAlpha = 0x2;
        const int PixelFourCC = 0x4;
        const int PixelRgb = 0x40;
        const int PixelLuminance = 0x20000;

        readonly byte[] data;
        readonly int flags, pitch, pixelFlags, fourCC, bitCount;
        readonly uint redMask, greenMask, blueMask, alphaMask;

        public readonly int Width;
        public readonly int Height;
        public readonly Format Format;

        public static bool IsDds(byte[] data)
        {
            return data.Length >= 4 && data[0] == 'D' && data[1] == 'D' && data[2] == 'S' && data[3] == ' ';
        }

        /// <summary>Reads the header; anything but a DDS file throws.</summary>
        public DdsImage(byte[] data)
        {
            if (!IsDds(data) || data.Length < HeaderEnd || BitConverter.ToInt32(data, 4) != 124)
                throw new InvalidDataException("Not a DDS file.");
            this.data = data;
            flags = BitConverter.ToInt32(data, 8);
            Height = BitConverter.ToInt32(data, 12);
            Width = BitConverter.ToInt32(data, 16);
            pitch = BitConverter.ToInt32(data, 20);
            pixelFlags = BitConverter.ToInt32(data, 80);
            fourCC = BitConverter.ToInt32(data, 84);
            bitCount = BitConverter.ToInt32(data, 88);
            redMask = BitConverter.ToUInt32(data, 92);
            greenMask = BitConverter.ToUInt32(data, 96);
            blueMask = BitConverter.ToUInt32(data, 100);
            alphaMask = BitConverter.ToUInt32(data, 104);
            if (Width <= 0 || Height <= 0)
                throw new InvalidDataException("DDS file without a size.");
            Format = ReadFormat();
        }

        Format ReadFormat()
        {
            bool alpha = (pixelFlags & PixelAlphaPixels) != 0 && alphaMask != 0;
            if ((pixelFlags & PixelFourCC) != 0)
            {
                switch ((Format)fourCC)
                {
                    case Format.Dxt1:
                    case Format.Dxt2:
                    case Format.Dxt3:
                    case Format.Dxt4:
                    case Format.Dxt5:
                    case Format.A16B16G16R16:
                        return (Format)fourCC;
                }
                return Format.Unknown;
            }
            if ((pixelFlags & PixelRgb) != 0)
            {
                switch (bitCount)
                {
                    case 32:
                        if (redMask == 0xff0000) return alpha ? Format.A8R8G8B8 : Format.X8R8G8B8;
                        if (redMask == 0xff) return alpha ? Format.A8B8G8R8 : Format.X8B8G8R8;
                        if (redMask == 0x3ff00000) return Format.A2R10G10B10;
                        if (redMask == 0x3ff) return Format.A2B10G10R10;
                        break;
                    case 24:
                        return Format.R8G8B8;
                    case 16:
                        if (redMask == 0xf800) return Format.R5G6B5;
                        if (redMask == 0x7c00) return alpha ? Format.A1R5G5B5 : Format.X1R5G5B5;
                        if (redMask == 0xf00) return alpha ? Format.A4R4G4B4 : Format.X4R4G4B4;
                        if (redMask == 0xe0) return Format.A8R3G3B2;
                        break;
                    case 8:
                        if (redMask == 0xe0) return Format.R3G3B2;
                        break;
                }
                return Format.Unknown;
            }
            if ((pixelFlags & PixelLuminance) != 0 && bitCount == 8)
                return Format.L8;
            if ((pixelFlags & PixelAlpha) != 0 && bitCount == 8)
                return Format.A8;
            return Format.Unknown;
        }

        /// <summary>The top-level image; a file too short for its pixels throws.</summary>
        public Bitmap Decode()
        {
            int[] argb = new int[Width * Height];
            // Here a FourCC image, including DXT, which D3DX decompresses, keeps this all-zero
            // array, so its texture loads fully transparent black.
            if ((pixelFlags & PixelFourCC) == 0 && bitCount % 8 == 0 && bitCount >= 8 && bitCount <= 32)
                DecodeMasked(argb);

            Bitmap bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly,
                PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < Height; y++)
                    Marshal.Copy(argb, y * Width, bits.Scan0 + y * bits.Stride, Width);
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        void DecodeMasked(int[] argb)
        {
            int bytesPerPixel = bitCount / 8;
            int rowPitch = (flags & FlagPitch) != 0 && pitch > 0 ? pitch : Width * bytesPerPixel;
            Need(rowPitch * (Height - 1) + Width * bytesPerPixel);
            bool luminance = (pixelFlags & PixelLuminance) != 0;
            bool alphaOnly = (pixelFlags & (PixelRgb | PixelLuminance)) == 0;
            for (int y = 0; y < Height; y++)
            {
                int row = HeaderEnd + y * rowPitch;
                for (int x = 0; x < Width; x++)
                {
                    uint value = 0;
                    for (int b = 0; b < bytesPerPixel; b++)
                        value |= (uint)data[row + x * bytesPerPixel + b] << (8 * b);
                    int a = Channel(value, alphaMask, 255);
                    int r, g, bl;
                    if (alphaOnly)
                        r = g = bl = 0;
                    else if (luminance)
                        r = g = bl = Channel(value, redMask, 0);
                    else
                    {
                        r = Channel(value, redMask, 0);
                        g = Channel(value, greenMask, 0);
                        bl = Channel(value, blueMask, 0);
                    }
                    argb[y * Width + x] = (a << 24) | (r << 16) | (g << 8) | bl;
                }
            }
        }

        /// <summary>The masked bits scaled to 0..255; an empty mask gives the default.</summary>
        static int Channel(uint value, uint mask, int empty)
        {
            if (mask == 0)
                return empty;
            int shift = 0;
            while (((mask >> shift) & 1) == 0)
                shift++;
            uint max = mask >> shift;
            return (int)((ulong)((value & mask) >> shift) * 255 / max);
        }

        void Need(int pixelBytes)
        {
            if (data.Length < HeaderEnd + pixelBytes)
                throw new InvalidDataException("DDS file is shorter than its image.");
        }
    }
}

// Stand-in for Managed DirectX's D3DX Font: DrawText paints the text into the device's back
// buffer with System.Drawing, in the rectangle, through the sprite's Transform. The face comes
// from the description (a missing face falls back to a default sans-serif), the height is the
// cell height in pixels, bold from weight 600 up, italic as asked.
using System;
using System.Drawing;
using System.Drawing.Text;

namespace Microsoft.DirectX.Direct3D
{
    public class Font : IDisposable
    {
        readonly Device device;
        System.Drawing.Font gdiFont;
        bool disposed;

        public Font(Device device, FontDescription description)
        {
            this.device = device;
            gdiFont = CreateGdiFont(description);
        }

        public bool Disposed { get { return disposed; } }

        /// <summary>Center and VerticalCenter align within the rectangle (Left/Top otherwise);
        /// WordBreak wraps at the rectangle's width, else lines break only at newlines; ExpandTabs
        /// sets tab stops every 8 average characters; without NoClip the text is clipped to the
        /// rectangle. An empty rectangle places the text at its corner, unbounded. Returns the
        /// height of the text.</summary>
        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            Graphics g = device.BackBufferGraphics;
            if (disposed || g == null || string.IsNullOrEmpty(text))
                return 0;
            System.Drawing.Drawing2D.Matrix world = Sprite.ToGdi(sprite != null ? sprite.Transform : Matrix.Identity);
            if (world == null)
                return 0;

            bool bounded = rect.Width > 0 && rect.Height > 0;
            using (StringFormat layout = new StringFormat(StringFormat.GenericTypographic))
            using (SolidBrush brush = new SolidBrush(color))
            {
                layout.FormatFlags = 0;
                if ((format & DrawTextFormat.WordBreak) == 0 || !bounded)
                    layout.FormatFlags |= StringFormatFlags.NoWrap;
                if ((format & DrawTextFormat.NoClip) != 0)
                    layout.FormatFlags |= StringFormatFlags.NoClip;
                layout.Alignment = (format & DrawTextFormat.Center) != 0 ? StringAlignment.Center : StringAlignment.Near;
                layout.LineAlignment = (format & DrawTextFormat.VerticalCenter) != 0 ? StringAlignment.Center : StringAlignment.Near;
                layout.Trimming = StringTrimming.None;
                if ((format & DrawTextFormat.ExpandTabs) != 0)
                    layout.SetTabStops(0, new float[] { 8 * gdiFont.Size / 2 });

                g.Transform = world;
                try
                {
                    if (bounded)
                        g.DrawString(text, gdiFont, brush, rect, layout);
                    else
                        g.DrawString(text, gdiFont, brush, new PointF(rect.X, rect.Y), layout);
                    SizeF size = g.MeasureString(text, gdiFont, bounded ? rect.Width : int.MaxValue, layout);
                    return (int)Math.Ceiling(size.Height);
                }
                finally
                {
                    g.ResetTransform();
                    world.Dispose();
                }
            }
        }

        public void OnLostDevice()
        {
        }

        public void OnResetDevice()
        {
        }

        public void Dispose()
        {
            if (gdiFont != null)
                gdiFont.Dispose();
            gdiFont = null;
            disposed = true;
        }

        static System.Drawing.Font CreateGdiFont(FontDescription description)
        {
            // Mono's font lookup answers an unknown face with any installed one (even a symbol
            // font), so only a family of the very name asked for is taken.
            FontFamily family = FontFamily.GenericSansSerif;
            try
            {
                FontFamily found = new FontFamily(description.FaceName ?? "");
                if (string.Equals(found.Name, description.FaceName, StringComparison.OrdinalIgnoreCase))
                    family = found;
            }
            catch (ArgumentException)
            {
            }
            FontStyle style = FontStyle.Regular;
            if ((int)description.Weight >= 600)
                style |= FontStyle.Bold;
            if (description.IsItalic)
                style |= FontStyle.Italic;
            if (!family.IsStyleAvailable(style))
                style = FontStyle.Regular;

            // A positive height is the cell height (ascent + descent), a negative one the em size.
            float size = Math.Abs(description.Height);
            if (description.Height > 0)
            {
                int cell = family.GetCellAscent(style) + family.GetCellDescent(style);
                if (cell > 0)
                    size = size * family.GetEmHeight(style) / cell;
            }
            return new System.Drawing.Font(family, Math.Max(1f, size), style, GraphicsUnit.Pixel);
        }
    }

    public struct FontDescription
    {
        public int Height;
        public int Width;
        public FontWeight Weight;
        public int MipLevels;
        public bool IsItalic;
        public CharacterSet CharSet;
        public Precision OutputPrecision;
        public FontQuality Quality;
        public PitchAndFamily PitchAndFamily;
        public string FaceName;
    }
}

// Stand-in for Managed DirectX's Direct3D material types: ColorValue (four floats 0..1),
// Material (each colour readable as a System.Drawing.Color or as a ColorValue, one value
// underneath) and ExtendedMaterial (a material with its texture file name, as a mesh file gives).
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
    public struct ColorValue
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public ColorValue(float red, float green, float blue, float alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        /// <summary>Components 0..255, opaque.</summary>
        public ColorValue(int red, int green, int blue)
            : this(red / 255f, green / 255f, blue / 255f, 1f)
        {
        }

        internal static ColorValue FromColor(Color c)
        {
            return new ColorValue(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
        }

        internal Color ToColor()
        {
            return Color.FromArgb(ToByte(Alpha), ToByte(Red), ToByte(Green), ToByte(Blue));
        }

        static int ToByte(float f)
        {
            if (!(f > 0))
                return 0;
            if (f >= 1)
                return 255;
            return (int)(f * 255 + 0.5f);
        }
    }

    public struct Material
    {
        ColorValue diffuse;
        ColorValue ambient;
        ColorValue specular;
        ColorValue emissive;
        float specularSharpness;

        public Color Diffuse
        {
            get { return diffuse.ToColor(); }
            set { diffuse = ColorValue.FromColor(value); }
        }

        public Color Ambient
        {
            get { return ambient.ToColor(); }
            set { ambient = ColorValue.FromColor(value); }
        }

        public ColorValue DiffuseColor
        {
            get { return diffuse; }
            set { diffuse = value; }
        }

        public ColorValue AmbientColor
        {
            get { return ambient; }
            set { ambient = value; }
        }

        public ColorValue SpecularColor
        {
            get { return specular; }
            set { specular = value; }
        }

        public ColorValue EmissiveColor
        {
            get { return emissive; }
            set { emissive = value; }
        }

        public float SpecularSharpness
        {
            get { return specularSharpness; }
            set { specularSharpness = value; }
        }

        /// <summary>Built from every colour and the sharpness, so equal materials hash alike.</summary>
        public override int GetHashCode()
        {
            int hash = specularSharpness.GetHashCode();
            foreach (ColorValue c in new ColorValue[] { diffuse, ambient, specular, emissive })
            {
                hash = hash * 31 + c.Red.GetHashCode();
                hash = hash * 31 + c.Green.GetHashCode();
                hash = hash * 31 + c.Blue.GetHashCode();
                hash = hash * 31 + c.Alpha.GetHashCode();
            }
            return hash;
        }
    }

    public struct ExtendedMaterial
    {
        public Material Material3D;
        public string TextureFilename;
    }
}

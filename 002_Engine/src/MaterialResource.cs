/*
 * Wraps one Direct3D material and an optional texture handle, and sorts them into a render type
 * flag. Create copies the material, forces white ambient, then marks it alpha-blended when the
 * diffuse alpha is below 255 or the texture format has an alpha channel or is Dxt3, or
 * alpha-additive for Dxt5. The texture is obtained from ResourceCenter and given back to it on
 * Dispose.
 */
namespace Engine
{
	using System;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	/// Summary description for MaterialResource.
	/// </summary>
	public class MaterialResource : IDisposable
	{
		/// <summary>
		/// Bit flags for Type. A renderer draws a material only when Type AND its mask is nonzero,
		/// so a mask of 3 takes opaque and alpha-blended materials but not additive ones.
		/// </summary>
		private static uint Opaque = 1;
		private static uint AlphaBlending = 2;
		private static uint AlphaAdditive = 4;
		/**
		 * private variables
		 */
		private Material	d3dMaterial;
		private TextureID	texID;
		private uint		type;

		public uint Type
		{
			get
			{
				return type;
			}
			set
			{
				this.type = value;
			}
		}

		public MaterialResource(ExtendedMaterial mat, string folder)
		{
			Create(mat, folder);
		}

		public void Create(ExtendedMaterial mat, string folder)
		{
			// The type is reset and the texture released first, so a second Create call never keeps
			// the result of an earlier material.
			Dispose();
			this.texID = null;
			Type = Opaque;
			this.d3dMaterial = mat.Material3D;
			// для водительских очков вырубаем подсветку
			if ( folder != null && folder.IndexOf("driver") >= 0 )
			{
				this.d3dMaterial.EmissiveColor = new ColorValue(0, 0, 0);
			}
			this.d3dMaterial.Ambient = System.Drawing.Color.White;


			// A diffuse alpha of 128, for example, makes the material blended even when it has no
			// texture.
			if (this.d3dMaterial.Diffuse.A < 255)
				Type = AlphaBlending;

			if (mat.TextureFilename != null && mat.TextureFilename.Length > 0)
			{
				this.texID = ResourceCenter.Instance().CreateTextureFromFile(folder + @"\" + mat.TextureFilename);				
				// The texture result replaces the diffuse-based type only when it matches. An
				// alpha format or Dxt3 gives AlphaBlending, Dxt5 gives AlphaAdditive, and any
				// other format leaves the type as it was.
				if ((texID.Format == Format.A8R8G8B8)
					|| (texID.Format == Format.A1R5G5B5)
					|| (texID.Format == Format.A4R4G4B4)
					|| (texID.Format == Format.A8R3G3B2)
					|| (texID.Format == Format.A2B10G10R10)
					|| (texID.Format == Format.A8B8G8R8)
					|| (texID.Format == Format.A2R10G10B10)
					|| (texID.Format == Format.A16B16G16R16)
					|| (texID.Format == Format.Dxt3)
					)
					Type = AlphaBlending;
				else
					if (texID.Format == Format.Dxt5)
					Type = AlphaAdditive;
			}
		}

		public Material D3DMaterial
		{
			get{ return this.d3dMaterial; }
		}

		public TextureID TextureID
		{
			get{ return this.texID; }
		}

		#region IDisposable Members

		/// <summary>
		/// Hands the texture back to ResourceCenter. The material struct itself needs no release.
		/// </summary>
		public void Dispose()
		{
			if (this.texID != null)
				ResourceCenter.Instance().DisposeTexture(this.texID);
		}

		#endregion
	}
}

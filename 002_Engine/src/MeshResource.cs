/*
 * Keeps a mesh in two copies: a system-memory mesh built from a file or a D3DX shape, and a device
 * copy cloned from it for drawing. Each Create method fills the system mesh and the per-subset
 * MaterialResource array, then calls OnResetDevice to make the device copy. On device loss,
 * OnLostDevice drops only the device copy, and OnResetDevice clones it again from the system mesh,
 * which survives. Render walks the materials in subset order and draws those whose type matches
 * the caller's mask.
 */
namespace Engine
{
	using System;
    using System.IO;
    using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	/// Summary description for MeshResource.
	/// </summary>
	public class MeshResource : IDeviceDepended, IDisposable
	{
		/**
		 * Конструктор
		 */
		public MeshResource()
		{
		}


		/**
		 * Создание меша из файла в sysmem
		 */
		public void CreateFromFile(Device device, string path)
		{
			// проверяем, есть ли такой файл
			// File.Exists does not follow Mono's IOMAP, so the path is tested with this platform's
			// separator. A missing file is a load failure, as no mesh and no materials could be
			// drawn.
			if ( !File.Exists(path.Replace('\\', Path.DirectorySeparatorChar)) )
				throw new FileNotFoundException("Mesh file not found.", path);
		
			// загружаем системную память
			GraphicsStream adjacency;
			// Receives one material per attribute id. materials[i] later pairs with DrawSubset(i)
			// in Render, so this order must be kept.
			ExtendedMaterial[] mat;
			systemMemoryMesh = Mesh.FromFile(path, MeshFlags.SystemMemory, device, out adjacency, out mat);
			// тут мы оптимизируем меш
			using(adjacency)
			{
				// Merges duplicate vertices before optimizing, with a zero-filled WeldEpsilons and
				// no adjacency or remap output.
				systemMemoryMesh.WeldVertices(0, new WeldEpsilons(), null);
				// Compact drops unused data, attribute sort groups faces by attribute id so each
				// DrawSubset covers one range, and vertex-cache ordering reorders faces. The
				// loaded adjacency stream is consumed here and disposed by the using block.
				systemMemoryMesh.OptimizeInPlace(MeshFlags.OptimizeCompact | MeshFlags.OptimizeAttributeSort | MeshFlags.OptimizeVertexCache, adjacency);
				
				// получаем директорию, в которой находится модель
				string folder = new FileInfo(path).DirectoryName;

				// теперь создадим ресурсы для материалов
				this.materials = new MaterialResource[mat.Length];
				// Texture names in the file are resolved against the model's own directory.
				for (int i=0;i<mat.Length;i++)
				{
					materials[i] = new MaterialResource(mat[i], folder);
				}

			}
			// Готовим меш для рендера
			this.OnResetDevice(device, new SurfaceDescription());
		}

		/**
		 * Создание куба без текстуры по размерам
		 */
		public void CreateBox(Device device, float width, float height, float depth, Material mat)
		{
			// Generated shapes get a single untextured material with a null folder. Render
			// therefore draws only subset 0, and the type depends only on the diffuse alpha given.
			this.systemMemoryMesh = Mesh.Box(device, width, height, depth);
			ExtendedMaterial em = new ExtendedMaterial();
			em.Material3D = mat;
			em.TextureFilename = null;
			this.materials = new MaterialResource[1];
			this.materials[0] = new MaterialResource(em, null);
			// Готовим меш для рендера
			this.OnResetDevice(device, new SurfaceDescription());
		}

		/// <summary>
		/// Same single-material setup as CreateBox. sides sets the polygon's edge count and length
		/// the length of each edge.
		/// </summary>
		public void CreatePolygon(Device device, float length, int sides, Material mat)
		{
			this.systemMemoryMesh = Mesh.Polygon(device, length, sides);
			ExtendedMaterial em = new ExtendedMaterial();
			em.Material3D = mat;
			em.TextureFilename = null;
			this.materials = new MaterialResource[1];
			this.materials[0] = new MaterialResource(em, null);
			// Готовим меш для рендера
			this.OnResetDevice(device, new SurfaceDescription());
		}

		/// <summary>
		/// slices and stacks set the tessellation around and along the sphere's Z axis.
		/// </summary>
		public void CreateSphere(Device device, float radius, int slices, int stacks, Material mat)
		{
			this.systemMemoryMesh = Mesh.Sphere(device, radius, slices, stacks);
			ExtendedMaterial em = new ExtendedMaterial();
			em.Material3D = mat;
			em.TextureFilename = null;
			this.materials = new MaterialResource[1];
			this.materials[0] = new MaterialResource(em, null);
			// Готовим меш для рендера
			this.OnResetDevice(device, new SurfaceDescription());
		}

		/// <summary>
		/// radius1 is the radius at the negative-Z end, radius2 at the positive-Z end, and length
		/// runs along Z.
		/// </summary>
		public void CreateCylinder(Device device, float radius1, float radius2, float length, int slices, int stacks, Material mat)
		{
			this.systemMemoryMesh = Mesh.Cylinder(device, radius1, radius2, length, slices, stacks);
			ExtendedMaterial em = new ExtendedMaterial();
			em.Material3D = mat;
			em.TextureFilename = null;
			this.materials = new MaterialResource[1];
			this.materials[0] = new MaterialResource(em, null);
			// Готовим меш для рендера
			this.OnResetDevice(device, new SurfaceDescription());
		}

		public void CreateTorus(Device device, float innerRadius, float outerRadius, int sides, int rings, Material mat)
		{
			this.systemMemoryMesh = Mesh.Torus(device, innerRadius, outerRadius, sides, rings);
			ExtendedMaterial em = new ExtendedMaterial();
			em.Material3D = mat;
			em.TextureFilename = null;
			this.materials = new MaterialResource[1];
			this.materials[0] = new MaterialResource(em, null);
			// Готовим меш для рендера
			this.OnResetDevice(device, new SurfaceDescription());
		}

		/// <summary>
		/// deviation bounds how far the mesh may stray from the true font outline, and extrusion is
		/// the depth along negative Z.
		/// </summary>
		public void CreateTextFromFont(Device device, System.Drawing.Font font, string text, float deviation, float extrusion, Material mat)
		{
			this.systemMemoryMesh = Mesh.TextFromFont(device, font, text, deviation, extrusion);
			ExtendedMaterial em = new ExtendedMaterial();
			em.Material3D = mat;
			em.TextureFilename = null;
			this.materials = new MaterialResource[1];
			this.materials[0] = new MaterialResource(em, null);
			// Готовим меш для рендера
			this.OnResetDevice(device, new SurfaceDescription());
		}

		/// <summary>
		/// For each matching material, sets the Direct3D material, then stage 0 to its texture and
		/// stage 1 to the current logic's shadow map. When there is no texture, only stage 0 is
		/// cleared. Drawing uses the device copy, so OnResetDevice must have run since the last
		/// OnLostDevice.
		/// </summary>
		public void Render(Device device, float range, uint materialsType)
		{
			for(int i=0; i!=materials.Length; i++)
			{
				if( (materials[i].Type & materialsType) != 0)
				{
					// A SpecularSharpness of exactly 3.52 turns culling off for that subset so
					// both faces draw. Afterward, culling is set to counter-clockwise rather than
					// restored to its earlier state.
					if ( materials[i].D3DMaterial.SpecularSharpness == 3.52f )
					{
						device.RenderState.CullMode = Cull.None;
					}

					device.Material = materials[i].D3DMaterial;
					if ( materials[i].TextureID != null)
					{
						device.SetTexture(0, ResourceCenter.Instance().GetTexture(materials[i].TextureID));
						device.SetTexture(1, GameWorld.Instance().CurrentLogic.ShadowMap);
					}
					else
						device.SetTexture(0, null);
					localMemoryMesh.DrawSubset(i);

					if ( materials[i].D3DMaterial.SpecularSharpness == 3.52f )
					{
						device.RenderState.CullMode = Cull.CounterClockwise;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the system-memory copy, which stays valid across device resets. This object
		/// still owns it and disposes it.
		/// </summary>
		public Mesh GetMesh()
		{
			return systemMemoryMesh;
		}

		#region IDisposable Members
		/// <summary>
		/// Releases the device copy, then the system mesh, then each material's texture. The fields
		/// are nulled so a later Dispose skips them.
		/// </summary>
		public void Dispose()
		{
			// обнуляем локальную память
			OnLostDevice();

			// обнуляем систем мем
			if (systemMemoryMesh != null)
			{
				systemMemoryMesh.Dispose();
			}
			systemMemoryMesh = null;

			// обнуляем материалы
			if (materials != null)
				for(int i=0; i<materials.Length; i++)
				{
					materials[i].Dispose();
				}
			materials = null;
		}
		#endregion

		#region IDeviceDepended Members
		public void OnCreateDevice(Device device, SurfaceDescription backBufferDescription)
		{
		}

		/// <summary>
		/// Clearing SystemMemory from the options places the clone in device memory with the same
		/// vertex format. The system mesh must already exist, so a Create method has to run first.
		/// </summary>
		public void OnResetDevice(Device device, SurfaceDescription backBufferDescription)
		{
			// готовим меш для рендера
			localMemoryMesh = systemMemoryMesh.Clone(systemMemoryMesh.Options.Value & ~MeshFlags.SystemMemory, systemMemoryMesh.VertexFormat , device);
		}

		/// <summary>
		/// Checks Disposed as well as null, so it can run after device loss and again from Dispose.
		/// </summary>
		public void OnLostDevice()
		{
			// обнуляем локальную память
			if (localMemoryMesh != null && !localMemoryMesh.Disposed)
			{
				localMemoryMesh.Dispose();
			}
			localMemoryMesh = null;
		}

		public void OnDestroyDevice()
		{
		}
		#endregion

		/**
		 * private variables
		 */
		Mesh							systemMemoryMesh = null;
		/// <summary>
		/// Device copy used for drawing; null between OnLostDevice and OnResetDevice.
		/// </summary>
		Mesh							localMemoryMesh = null;
		/// <summary>
		/// One entry per subset, indexed like the mesh attribute ids.
		/// </summary>
		MaterialResource[]				materials = null;

	}
}

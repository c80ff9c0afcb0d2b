namespace Engine
{
    using System.Drawing;
    using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	/// Summary description for Model.
	/// </summary>
	public class Model : Object3D, IRenderable
	{
		protected MeshID					meshID = null;

		/// <summary>
		/// This is the shared handle counted by ResourceCenter. Setting it directly neither
		/// releases the old handle nor counts the new one.
		/// </summary>
		public virtual MeshID MeshID
		{
			get
			{
				return meshID;
			}
			set
			{
				meshID = value;
			}
		}

		public Model(string name) : base(name)
		{
		}

		public Model(string name, string meshPath) : base(name)
		{
			CreateMeshFromFile(meshPath);
		}

		/// <summary>
		/// Every CreateMesh method releases the current handle first, so a model holds at most one
		/// reference at a time.
		/// </summary>
		public void CreateMeshFromFile(string meshPath)
		{
			// если меш у нас уже есть, сначала его обнуляем
			if (meshID != null)
			{
				DisposeMesh();
			}
			meshID = ResourceCenter.Instance().CreateMeshFromFile(meshPath);
		}

		public void CreateMeshBox(float width, float height, float depth, Material mat)
		{
			// если меш у нас уже есть, сначала его обнуляем
			if (meshID != null)
			{
				DisposeMesh();
			}
			meshID = ResourceCenter.Instance().CreateMeshBox(width, height, depth, mat);
		}

		public void CreateMeshPolygon(float length, int sides, Material mat)
		{
			// если меш у нас уже есть, сначала его обнуляем
			if (meshID != null)
			{
				DisposeMesh();
			}
			meshID = ResourceCenter.Instance().CreateMeshPolygon(length, sides, mat);
		}

		public void CreateMeshSphere(float radius, int slices, int stacks, Material mat)
		{
			// если меш у нас уже есть, сначала его обнуляем
			if (meshID != null)
			{
				DisposeMesh();
			}
			meshID = ResourceCenter.Instance().CreateMeshSphere(radius, slices, stacks, mat);
		}

		public void CreateMeshCylinder(float radius1, float radius2, float length, int slices, int stacks, Material mat)
		{
			// если меш у нас уже есть, сначала его обнуляем
			if (meshID != null)
			{
				DisposeMesh();
			}
			meshID = ResourceCenter.Instance().CreateMeshCylinder(radius1, radius2, length, slices, stacks, mat);
		}

		public void CreateMeshTorus(float innerRadius, float outerRadius, int sides, int rings, Material mat)
		{
			// если меш у нас уже есть, сначала его обнуляем
			if (meshID != null)
			{
				DisposeMesh();
			}
			meshID = ResourceCenter.Instance().CreateMeshTorus(innerRadius, outerRadius, sides, rings, mat);
		}

		public void CreateMeshTextFromFont(System.Drawing.Font font, string text, float deviation, float extrusion, Material mat)
		{
			// если меш у нас уже есть, сначала его обнуляем
			if (meshID != null)
			{
				DisposeMesh();
			}
			meshID = ResourceCenter.Instance().CreateMeshTextFromFont(font, text, deviation, extrusion, mat);
		}

		/// <summary>
		/// Clearing the field after release makes a second call do nothing, so the handle is never
		/// released twice.
		/// </summary>
		public void DisposeMesh()
		{
			if (meshID != null)
			{
				ResourceCenter.Instance().DisposeMesh(meshID);
				meshID = null;
			}
		}

		public override void Dispose()
		{
			base.Dispose ();
			DisposeMesh();
		}

		/// <summary>
		/// A hidden model skips its children too, because the early return comes before the child
		/// loop.
		/// </summary>
		public virtual void Render(Device device, float range, uint materialsType)
		{
			if ( !Visible )
				return;

			// A model without a mesh draws nothing itself but still draws its children.
			if ( meshID != null)
			{
				// The world transform is set before the mesh is drawn. Each child sets its own
				// again, so the parent's matrix is not inherited here.
				device.Transform.World = Matrix;
				ResourceCenter.Instance().RenderMesh(meshID, range, materialsType);
			}
			
			// рендерим детей
			foreach (Object3D item in children.Values)
			{
				if ( item is IRenderable )
					(item as IRenderable).Render(device, range, materialsType);
			}
		}
	}
}

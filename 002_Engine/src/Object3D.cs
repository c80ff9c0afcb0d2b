using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Engine
{
	/// <summary>
	/// A generic 3D object.
	/// </summary>
	public class Object3D : IDisposable
	{
		// this object starts at the coordinates 0,0,0
		// we can translate this info with a translate vector3
		private string name;

		private Vector3 translate;

		// the scaling and rotation matrices
		private Matrix scaling;
		private Matrix rotation;

		// object's matrix calculated after
		// some ammount of transformations
		protected Matrix customMatrix;
		protected Matrix matrix;
		// if it has been moved or scaled
		// then we need to calculate the matrix
		private bool hasMoved;
		// if this objects parent has moved, then this object
		// has also moved inside the game, so this object needs
		// to update its matrix even thought he object itself has not
		// moved
		private bool hasParentMoved;

		private bool visible;

		protected Object3D parent;

		// sound object
		protected SoundEffect sound;

		public string Name
		{
			get { return name; }
		}

		public virtual Vector3 Translate
		{
			get
			{
				return translate;
			}
			set
			{
				translate = value;
				// must move the object given its new translation vector
				HasMoved = true;
			}
		}

		public virtual Matrix Scaling
		{
			get { return scaling; }
			set
			{
				scaling = value;
				HasMoved = true;
			}
		}

		public virtual Matrix Rotation
		{
			get { return rotation; }
			set
			{
				rotation = value;
				HasMoved = true;
			}
		}

		public virtual bool HasMoved
		{
			get
			{
				return hasMoved;
			}
			set
			{
				// set the children too
				if (value == true && hasMoved == false)
				{
					// Children are marked with HasParentMoved, not HasMoved, so they reuse their
					// own local matrix and only recombine it with the parent's.
					foreach (Object3D child in children.Values)
						child.HasParentMoved = true;

					// The attached sound is refreshed once per false-to-true change, as the object
					// starts to move.
					if (Sound != null)
						Sound.Update();
				}

				hasMoved = value;
			}
		}

		public virtual bool HasParentMoved
		{
			get
			{
				return hasParentMoved;
			}
			set
			{
				// set the children too
				if (value == true && hasParentMoved == false)
				{
					foreach (Object3D child in children.Values)
						child.HasParentMoved = true;
				}

				hasParentMoved = value;
			}
		}

		// the object's custom transformation matrix
		public virtual Matrix Matrix
		{
			// return the calculated matrix
			// if it hasn't changed, otherwise
			// calculate it, then return it.
			get
			{
				if (hasMoved || hasParentMoved)
					CalculateMatrix();
				return matrix;
			}
			set
			{
				matrix = value;
				// Setting the matrix directly clears only HasMoved; a set HasParentMoved still
				// causes a recompute on the next read.
				HasMoved = false;
			}
		}

		// hide or show
		public virtual bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public virtual Object3D Parent
		{
			get { return parent; }
			// Unlike Object2D, changing the parent does not mark this object as moved.
			set { parent = value; }
		}

		public SoundEffect Sound
		{
			get { return sound; }
			set
			{
				// The previous sound is disposed, so a SoundEffect must not be shared between
				// objects.
				if (sound != null)
					sound.Dispose();
				sound = value;

				// add some initial defaults values
				if (sound != null)
				{
					sound.Source = this;
					sound.Looping = true;
					sound.MinDistance = 1.0f;
					sound.MaxDistance = 100.0f;
					sound.Play();
				}
			}
		}

		protected Hashtable children = new Hashtable(8);

		public Object3D(string name)
		{
			this.name = name;

			translate = Vector3.Empty;
			rotation = Matrix.Identity;
			scaling = Matrix.Identity;
			customMatrix = Matrix.Identity;
			matrix = Matrix.Identity;

			parent = null;
			visible = true;
			hasMoved = false;
		}

		protected virtual void CalculateMatrix()
		{
			// customMatrix is recomputed only on local change; a parent-only move reuses it.
			if (hasMoved)
			{
				customMatrix = Scaling * Rotation * Matrix.Translation(Translate);
			}
			// if the parent matrix is not null, then this object was placed
			// relative to the parent, so we need to multiply the parent
			// matrix times the matrix calculated above
			if (parent != null)
			{
				// Reading parent.Matrix rebuilds ancestors first, so the chain resolves from the
				// root.
				matrix = customMatrix * parent.Matrix;
			}
			else
				matrix = customMatrix;

			// the matrix has been resynchronyzed with this object
			HasMoved = false;
			HasParentMoved = false;
		}

		public virtual void AddChild(Object3D child)
		{
			children.Add(child.Name, child);
			child.Parent = this;
		}

		public virtual void RemoveChild(string name)
		{
			Object3D child = (Object3D)children[name];

			if (child != null)
				child.Parent = null;

			children.Remove(name);
		}

		public virtual Object3D GetChild(string name)
		{
			try
			{
				return (Object3D)children[name];
			}
			catch
			{
				return null;
			}
		}

        public virtual void Dispose()
        {
            if (sound != null)
            {
                sound.Dispose();
            }
        }
	}
}

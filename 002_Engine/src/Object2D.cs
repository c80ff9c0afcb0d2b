/*
 * Keeps a 2D screen object's rectangle, rotation and color in a tree of uniquely named children.
 * Placement setters mark the object moved, which cascades to every descendant. The Matrix getter
 * then rebuilds the transform lazily, chaining to the parent's MatrixNoScale so children sit
 * relative to their parent. IsPointInside maps screen points back through it, while Render and
 * Dispose recurse into children.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Engine
{
	public class Object2D : IRenderable, IDisposable
	{
		private string name;
		private bool visible;

		protected Matrix matrix;
		protected Matrix matrixNoScale;
		private bool hasMoved;

		// color information
		private Color color;

		// rectangle information
		private Rectangle dstRect;

		// rotation information
		private float angle;
		private Point rotationPoint;

		// parent
		private Object2D parent;

		public string Name
		{
			get { return name; }
		}

		public virtual bool HasMoved
		{
			get
			{
				return hasMoved;
			}
			set
			{
				// set the child version too
				if (value == true && hasMoved == false)
				{
					// Cascades only on a false-to-true change, so an already marked subtree is not
					// walked again.
					foreach (Object2D child in children.Values)
						child.HasMoved = true;
				}

				hasMoved = value;
			}
		}

		public virtual Matrix Matrix
		{
			get
			{
				if (hasMoved)
					CalculateMatrix();
				return matrix;
			}
			set
			{
				matrix = value;
				// Clears the flag without cascading, so the assigned matrix holds until the next
				// placement change.
				HasMoved = false;
			}
		}

		public virtual Matrix MatrixNoScale
		{
			get
			{
				if (hasMoved)
					CalculateMatrix();
				return matrixNoScale;
			}
		}

		public virtual Object2D Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
				HasMoved = true;
			}
		}

		// hide or show
		public virtual bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		// color
		public virtual Color Color
		{
			get { return color; }
			set { color = value; }
		}

		// rectangle information
		public virtual Rectangle DstRect
		{
			get { return dstRect; }
			set
			{
				dstRect = value;
				HasMoved = true;
			}
		}

		public virtual Point Position
		{
			get { return dstRect.Location; }
			set
			{
				dstRect.Location = value;
				HasMoved = true;
			}
		}

		public virtual Size Size
		{
			get { return dstRect.Size; }
			set
			{
				dstRect.Size = value;
				HasMoved = true;
			}
		}

		// rotation info
		public virtual float Angle
		{
			get { return angle; }
			set
			{
				angle = value;
				HasMoved = true;
			}
		}

		public virtual Point RotationPoint
		{
			get { return rotationPoint; }
			set
			{
				rotationPoint = value;
				HasMoved = true;
			}
		}

		protected Hashtable children = new Hashtable(8);

		public Object2D(string name)
		{
			this.name = name;

			Color = Color.White;
			// Runs the virtual setter before subclass fields are set, so overrides such as
			// Button2D's see their members still null.
			DstRect = new Rectangle(0, 0, 0, 0);

			Visible = true;
			HasMoved = true;
		}

		protected virtual void CalculateMatrix()
		{
			// Rotates about RotationPoint in local space, then moves to DstRect's corner; a
			// rectangle at (100,50) with angle 0 gives a pure translation by (100,50).
			matrix = Matrix.Translation(-RotationPoint.X, -RotationPoint.Y, 0) *
				Matrix.RotationZ(Angle) *
				Matrix.Translation(DstRect.X + RotationPoint.X,
				DstRect.Y + RotationPoint.Y, 0);
			matrixNoScale = matrix;

			if (Parent != null)
			{
				// Reading the parent's MatrixNoScale first recalculates it if dirty, so the chain
				// resolves up to the root.
				matrix.Multiply(Parent.MatrixNoScale);
				matrixNoScale.Multiply(Parent.MatrixNoScale);
			}
			HasMoved = false;
		}

		// check if a point (in screen coords) is inside
		// the rectangle of the output image
		public virtual bool IsPointInside(int x, int y)
		{
			// Maps the point into local space and tests the open ranges 0..Width and 0..Height;
			// for an 80x20 rectangle at (100,50), (110,60) becomes (10,10) and is inside, while
			// (100,50) becomes (0,0) and is not.
			Vector3 point = Vector3.TransformCoordinate(
				new Vector3(x, y, 0), Matrix.Invert(Matrix));
			// check if point is between min/max X/Y
			if (point.X > 0 && point.X < DstRect.Width &&
				point.Y > 0 && point.Y < DstRect.Height)
				return true;
			else
				return false;
		}

		public virtual void AddChild(Object2D child)
		{
			// Hashtable.Add throws on a duplicate or null name; setting Parent marks the child
			// moved.
			children.Add(child.Name, child);
			child.Parent = this;
		}

		public virtual void RemoveChild(string name)
		{
			Object2D child = (Object2D)children[name];

			if (child != null)
				child.Parent = null;

			children.Remove(name);
		}

		public virtual Object2D GetChild(string name)
		{
			try
			{
				// A missing name yields null from the indexer, and the catch turns failures such
				// as a null name into null.
				return (Object2D)children[name];
			}
			catch
			{
				return null;
			}
		}

		/*
		 * This method should be overloaded by inheriting classes to
		 * perform specific render tasks unique to that object. This method
		 * renders all the immediate children of this object
		 */
		public virtual void Render(Device device, float range, uint materialsType)
		{
			if (Visible == false)
				return;

			foreach (Object2D child in children.Values)
				child.Render(device, range, materialsType);
		}

        public virtual void Dispose()
        {
            foreach (Object2D child in children.Values)
                child.Dispose();
        }
	}
}

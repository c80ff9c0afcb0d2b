/*
 * A textured 2D sprite that loads its texture through ResourceCenter and draws the SrcRect part of
 * it scaled to DstRect. It is rotated by Angle around RotationPoint, and its children are drawn
 * afterwards, inside the sprite batch that GameWorld.Render2D opens.
 */
using System.Drawing;
using Microsoft.DirectX;

namespace Engine {
	public class Graph2D : Object2D {
	
		protected TextureID texID;
		public virtual TextureID TextureID {
			get { return texID; }
		}
		
		Rectangle srcRect;
		public virtual Rectangle SrcRect {
			get {
				return srcRect;
			}
			set {
				srcRect = value;
			}
		}
		
		public Graph2D(string name, string textureFile): base(name) {
			texID = ResourceCenter.Instance().CreateTextureFromFile(textureFile);
			// seting rectangles on texture being same as whole size of texture
			SrcRect = new Rectangle(0, 0, texID.Width, texID.Height);
			DstRect = new Rectangle(0, 0, texID.Width, texID.Height);
		}
		
		protected override void CalculateMatrix() {
			// The sprite rotates around RotationPoint and then moves to DstRect. Scaling stays out
			// of matrixNoScale, so children inherit the parent's position and rotation but not its
			// stretch.
			matrixNoScale = Matrix.Translation(-RotationPoint.X, -RotationPoint.Y , 0) * Matrix.RotationZ(Angle) * Matrix.Translation(DstRect.X + RotationPoint.X, DstRect.Y + RotationPoint.Y, 0);
			matrix = Matrix.Scaling(DstRect.Width / (float)SrcRect.Width, DstRect.Height / (float)SrcRect.Height, 1) * matrixNoScale;
			
			if(Parent != null) {
				matrix.Multiply(Parent.MatrixNoScale);
				matrixNoScale.Multiply(Parent.MatrixNoScale);
			}
			HasMoved = false;
		}

		public override bool IsPointInside(int x, int y) {
			// The screen point is mapped back into texture pixels. The bounds then reduce to
			// SrcRect's width and height, with the edges excluded.
			Vector3 pt = Vector3.TransformCoordinate(new Vector3(x, y, 0), Matrix.Invert(Matrix));
			
			if(pt.X > 0 && pt.X < DstRect.Width * (SrcRect.Width / (float)DstRect.Width) && pt.Y > 0 && pt.Y < DstRect.Height * (SrcRect.Height / (float)DstRect.Height)) {
				return true;
			} else {
				return false;
			}
		}
		
		public override void Render(Microsoft.DirectX.Direct3D.Device device, float range, uint materialsType) {
			if(!Visible) return;
			ResourceCenter.Instance().Sprite.Transform = Matrix;
			ResourceCenter.Instance().Sprite.Draw((Microsoft.DirectX.Direct3D.Texture)ResourceCenter.Instance().GetTexture(texID), SrcRect, Vector3.Empty, Vector3.Empty, Color);
			
			// Children draw after their parent, so they appear on top of it.
			foreach(Object2D child in children.Values) {
				child.Render(device, range, materialsType);
			}
		}
		
		public override void Dispose() {
			if(texID != null)
				ResourceCenter.Instance().DisposeTexture(texID);
			
			foreach(Object2D child in children.Values) {
				child.Dispose();
			}
		}
	}
}

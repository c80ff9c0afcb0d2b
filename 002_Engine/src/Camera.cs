using System;
using System.Windows.Forms;
using System.Drawing.Text;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;

namespace Engine
{
	/// <summary>
	/// A camera.
	/// </summary>
	public class Camera : Object3D, ICamera
	{
		// field of view
		private float fov;
		private float aspectRatio;
		private float nearPlane;
		private float farPlane;

		public float Fov
		{
			get
			{
				return fov;
			}
			set
			{
				fov = value;
			}
		}

		public float AspectRatio
		{
			get
			{
				return aspectRatio;
			}
			set
			{
				aspectRatio = value;
			}
		}

		public float NearPlane
		{
			get
			{
				return nearPlane;
			}
			set
			{
				nearPlane = value;
			}
		}

		public float FarPlane
		{
			get
			{
				return farPlane;
			}
			set
			{
				farPlane = value;
			}
		}

		public Camera(string name) :
			base(name)
		{
			// 45 degrees in radians, about 0.785; 1.333 matches a 4:3 view.
			fov = 45.0f * (float)Math.PI / 180.0f;
			aspectRatio = 1.333f;
			nearPlane = 0.1f;
			farPlane = 1000.0f;
		}

		/// <summary>
		/// The view matrix is the inverse of the object's own matrix, so the world is seen from
		/// where the camera stands.
		/// </summary>
		public Matrix GetViewMatrix(double time, float dT)
		{
			return Matrix.Invert(Matrix);
		}

		public Matrix GetProjMatrix(double time, float dT)
		{
			// Left-handed perspective; NearPlane must be above zero and below FarPlane.
			return Matrix.PerspectiveFovLH(Fov, AspectRatio,
				NearPlane, FarPlane);
		}
	}
}

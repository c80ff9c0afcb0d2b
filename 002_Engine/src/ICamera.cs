using Microsoft.DirectX;

namespace Engine
{
	/// <summary>
	/// A point of view; GameWorld renders through its CurrentCamera.
	/// </summary>
	public interface ICamera
	{
		Matrix GetViewMatrix(double time, float dT);
		Matrix GetProjMatrix(double time, float dT);
	}
}

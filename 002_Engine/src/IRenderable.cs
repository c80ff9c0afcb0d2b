using Microsoft.DirectX.Direct3D;

namespace Engine
{
	/// <summary>
	/// Anything GameWorld draws; materialsType is the mask of material types of the current pass.
	/// </summary>
	public interface IRenderable
	{
		void Render(Device device, float range, uint materialsType);
	}
}

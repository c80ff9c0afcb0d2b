using Microsoft.DirectX.Direct3D;

namespace Engine
{
	/// <summary>
	/// Anything holding device resources, told of the device's creation, reset, loss and end.
	/// </summary>
	public interface IDeviceDepended
	{
		void OnCreateDevice(Device device, SurfaceDescription backBufferDescription);
		void OnResetDevice(Device device, SurfaceDescription backBufferDescription);
		void OnLostDevice();
		void OnDestroyDevice();
	}
}

namespace Engine
{
	/// <summary>
	/// An object whose geoms join the world's collision space while it is a root object.
	/// </summary>
	public interface IPhysical
	{
		void AddToOdeSpace();
		void RemoveFromOdeSpace();
	}
}

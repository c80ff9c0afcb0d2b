namespace Engine
{
	/// <summary>
	/// What GameWorld's collision callback reads of the object behind each geom.
	/// </summary>
	public interface ICollidable
	{
		void ContactedCallback(Object3D obj);
		uint CollideBits { get; }
		float Mu { get; }
		float Bounce { get; }
		SoundEffect CollisionSound { get; }
		SoundEffect SlideSound { get; }
		ODE.Body OdeBody { get; }
	}
}

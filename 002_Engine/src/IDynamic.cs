namespace Engine
{
	/// <summary>
	/// Anything GameWorld moves on each frame; dT is the frame's step in seconds.
	/// </summary>
	public interface IDynamic
	{
		void Update(double time, float dT);
	}
}

namespace Engine
{
	/// <summary>
	/// Render passes; 1 &lt;&lt; value is the MaterialResource type bit drawn in that pass.
	/// </summary>
	public enum RENDER_TYPE
	{
		SOLID,
		TRANSPARENCY,
		SHADOW
	}
}

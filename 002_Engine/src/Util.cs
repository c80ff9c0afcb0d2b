namespace Engine.Util
{
	/// <summary>
	/// Button2D states; LastState asks for the state held before the current one.
	/// </summary>
	public enum ButtonState
	{
		Normal,
		MouseOver,
		Pressed,
		Disabled,
		LastState
	}

	/// <summary>
	/// The Win32 mouse messages Button2D handles.
	/// </summary>
	public enum WM : uint
	{
		MOUSEFIRST = 0x0200,
		LBUTTONDOWN = 0x0201,
		LBUTTONUP = 0x0202,
		LBUTTONDBLCLK = 0x0203
	}
}

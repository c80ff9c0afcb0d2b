using System;
using System.Windows.Forms;

namespace Engine
{
	/// <summary>
	/// Anything that takes the keyboard and window messages; GameWorld passes input only while
	/// ActiveInput is true.
	/// </summary>
	public interface IInputable
	{
		bool ActiveInput { get; set; }
		void Input(double time, float dT);
		void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp);
		IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing);
	}
}

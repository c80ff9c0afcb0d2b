/*
 * Confirmation panel for quitting: a 340x200 plane with a centred localized title and two buttons.
 * The first button's handler hooks ExitProgram to this panel's Deactivated event and then hides
 * the panel. So the framework passed to the constructor is disposed from that event, not inside
 * the click. The second button returns to the "plane_menu" panel.
 */
using System;
using System.Drawing;

using Microsoft.Samples.DirectX.UtilityToolkit;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

using Engine;

namespace CarDemoSample
{
	/// <summary>
	/// PlaneExit.cs
	/// </summary>
	public class PlaneExit : Plane2D
	{
		#region Private&Protected Members
		Color normalColor			= Color.FromArgb(153, 255, 255, 255);
		Color overColor				= Color.FromArgb(255, 255, 255, 255);
		Color pressedColor			= Color.FromArgb(153, 0, 0, 0);
		Color disabledColor			= Color.FromArgb(38, 255, 255, 255);

		private Framework framework;
		#endregion

		#region Construktoro(s)
		public PlaneExit(Framework framework, string name, string textureFile): base(name, textureFile)
		{
			this.framework			= framework;

			//title
			Size = new Size(340, 200);

			//exit_title
			Text2D text				= new Text2D("exit_title", CarDemoSample.CarDemo.Loc.GetString("/loc/exit"), "Impact", 30, 22, FontWeight.Normal);
			text.Color				= Color.FromArgb(200, 0, 0, 0);
			// The title box spans the full panel width and is 36 pixels high, so
			// DrawTextFormat.Center centres the text across the panel.
			text.Position			= new Point(0, 10);
			text.Size				= new Size(Size.Width, 36);
			text.Format				= DrawTextFormat.Center;
			AddChild(text);

			//buttons
			Button2D button			= new Button2D("exit_continue", "data\\gui\\BT_yes.dds");
			// The first button sits one button height plus 15 pixels above the second. With a
			// 40-pixel height it lands at 200-40-60-40 = 60, and the second at 200-40-45 = 115.
			button.Position			= new Point((int)((Size.Width - button.Size.Width) * 0.5f), Size.Height - button.Size.Height - 60 - button.Size.Height);
			button.SoundOver		= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick		= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);
			button.Clicked			+= new EventHandler(YesClickedEventHandler);

			button					= new Button2D("exit_restart", "data\\gui\\BT_no.dds");
			button.Position			= new Point((int)((Size.Width - button.Size.Width) * 0.5f), Size.Height - button.Size.Height - 45);
			button.SoundOver		= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick		= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);
			button.Clicked			+= new EventHandler(NoClickedEventHandler);
		}
		#endregion

		#region YesClickedEventHandler
		private void YesClickedEventHandler(object sender, EventArgs e)
		{
			// Subscribed before Hide is called so the handler is in place when the panel raises
			// Deactivated.
			Deactivated				+= new EventHandler(ExitProgram);
			Hide();
		}
		#endregion
		#region ExitProgram
		private void ExitProgram(object sender, EventArgs e)
		{
			framework.Dispose();
		}
		#endregion
		#region NoClickedEventHandler
		/// <summary>
		/// Shows the menu again before hiding this panel, so the program keeps running.
		/// </summary>
		private void NoClickedEventHandler(object sender, EventArgs e)
		{
			(GameWorld.Instance().GetObject2D("plane_menu") as Plane2D).Show();
			Hide();
		}
		#endregion
	}
}

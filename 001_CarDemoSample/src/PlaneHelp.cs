/*
 * Help panel: a 500x400 plane with a centred title image, and the localized help text wrapped at
 * word breaks with tabs expanded, starting at (25, 60). Its back button shows the "plane_menu"
 * panel and hides this one.
 */
using System;
using System.Drawing;

using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

using Engine;

namespace CarDemoSample
{
	/// <summary>
	/// PlaneHelp.cs
	/// </summary>
	public class PlaneHelp : Plane2D
	{
		#region Private&Protected Members
		Color normalColor				= Color.FromArgb(153, 255, 255, 255);
		Color overColor					= Color.FromArgb(255, 255, 255, 255);
		Color pressedColor				= Color.FromArgb(153, 0, 0, 0);
		Color disabledColor				= Color.FromArgb(38, 255, 255, 255);
		#endregion

		#region Construktoro(s)
		public PlaneHelp(string name, string textureFile): base(name, textureFile)
		{
			//title
			Size = new Size(500, 400);

			//help_title
			Graph2D graph				= new Graph2D("help_title", "data\\gui\\TIT_help.dds");
			// Centred horizontally by taking half the leftover width, 1 pixel below the top.
			graph.Position				= new Point((int)((Size.Width - graph.Size.Width) * 0.5f), 1);
			AddChild(graph);

			string Ctext				= CarDemoSample.CarDemo.Loc.GetString("/loc/help/text");

			//help_text
			Text2D text					= new Text2D("help_text", Ctext, "Tahoma", 22, 0, FontWeight.Normal);
			text.Color					= Color.FromArgb(200, 0, 0, 0);
			text.Position				= new Point(25, 60);
			text.Size					= new Size(Size.Width, Size.Height);
			text.Format					= DrawTextFormat.WordBreak | DrawTextFormat.ExpandTabs;
			AddChild(text);

			//BT_back
			Button2D button				= new Button2D("race", "data\\gui\\BT_back.dds");
			// Centred horizontally, 20 pixels above the bottom edge.
			button.Position				= new Point((int)((Size.Width - button.Size.Width) * 0.5f), Size.Height - button.Size.Height - 20);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);
			button.Clicked				+= new EventHandler(BackClickedEventHandler);
		}
		#endregion

		#region BackClickedEventHandler
		/// <summary>
		/// Shows the menu before hiding this panel; both are looked up by name.
		/// </summary>
		private void BackClickedEventHandler(object sender, EventArgs e)
		{
			(GameWorld.Instance().GetObject2D("plane_menu") as Plane2D).Show();
			Hide();
		}
		#endregion
	}
}

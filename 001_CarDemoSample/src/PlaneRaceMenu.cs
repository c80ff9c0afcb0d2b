using System;
using System.Drawing;
using System.Windows.Forms;

using Engine;

namespace CarDemoSample
{
	/// <summary>
	/// PlaneRaceMenu.cs: the pause menu Escape opens during a race.
	/// </summary>
	public class PlaneRaceMenu : Plane2D
	{
		#region Construktoro(s)
		public PlaneRaceMenu(string name, string textureFile): base(name, textureFile)
		{
			Activating					+= new EventHandler(ActivatingEventHandler);

			//title
			Size = new Size(340, 300);

			//pause_title
			Graph2D graph				= new Graph2D("pause_title", "data\\gui\\TIT_pause.dds");
			graph.Position				= new Point((int)((Size.Width - graph.Size.Width) * 0.5f), 1);
			AddChild(graph);

			//BT_continue
			Button2D button				= new Button2D("continue", "data\\gui\\BT_continue.dds");
			button.Position				= new Point((int)((Size.Width - button.Size.Width) * 0.5f), 70);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);
			button.Clicked				+= new EventHandler(ContinueClickedEventHandler);

			//BT_restart
			button						= new Button2D("restart", "data\\gui\\BT_restart.dds");
			button.Position				= new Point((int)((Size.Width - button.Size.Width) * 0.5f), 140);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);
			button.Clicked				+= new EventHandler(RestartClickedEventHandler);

			//BT_menu
			button						= new Button2D("menu", "data\\gui\\BT_menu.dds");
			button.Position				= new Point((int)((Size.Width - button.Size.Width) * 0.5f), 210);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);
			button.Clicked				+= new EventHandler(MenuClickedEventHandler);
		}
		#endregion

		#region ActivatingEventHandler
		private void ActivatingEventHandler(object sender, EventArgs e)
		{
			GameWorld.Instance().IsPause	= true;
		}
		#endregion
		#region ContinueClickedEventHandler
		/// <summary>
		/// Does what a second Escape does: the race logic resumes a countdown it paused, then the
		/// plane hides and the world runs again.
		/// </summary>
		private void ContinueClickedEventHandler(object sender, EventArgs e)
		{
			GameWorld.Instance().OnKeyEvent(Keys.Escape, true, false);
			Resume();
		}
		#endregion
		#region RestartClickedEventHandler
		private void RestartClickedEventHandler(object sender, EventArgs e)
		{
			(GameWorld.Instance().CurrentLogic as LogicRace).RestartRace();
			Resume();
		}
		#endregion
		#region MenuClickedEventHandler
		/// <summary>
		/// The race stays paused behind the main menu, whose back button returns to it.
		/// </summary>
		private void MenuClickedEventHandler(object sender, EventArgs e)
		{
			(GameWorld.Instance().GetObject2D("plane_menu") as Plane2D).Show();
			Hide();
		}
		#endregion

		#region Resume
		private void Resume()
		{
			Hide();
			GameWorld.Instance().IsPause	= false;
			ResourceCenter.Instance().Device.ShowCursor(false);
		}
		#endregion
	}
}

/*
 * Shows the results of a finished race in a 500 by 400 plane: a large position figure, a
 * word-wrapped summary, a centred message, and two buttons. The caller fills the texts through the
 * string properties, which read and write child texts built in the constructor, and sets Location
 * and Track before showing the plane. The restart button either repeats the current LogicRace or
 * hands Location, Track and race mode to the car plane. The menu button shows the main menu plane,
 * and each button hides this one.
 */
using System;
using System.Drawing;

using Microsoft.DirectX.Direct3D;

using Engine;

namespace CarDemoSample
{
	/// <summary>
	/// PlaneSummary.cs: the race's results, shown by LogicRace when the last lap ends.
	/// </summary>
	public class PlaneSummary : Plane2D
	{
		#region Private&Protected Members
		/// <summary>
		/// Caption colours of the restart button by state, in ARGB. An alpha of 153 draws normal
		/// and pressed text at about 60% opacity, and 38 draws disabled text at about 15%.
		/// </summary>
		Color normalColor				= Color.FromArgb(153, 255, 255, 255);
		Color overColor					= Color.FromArgb(255, 255, 255, 255);
		Color pressedColor				= Color.FromArgb(153, 0, 0, 0);
		Color disabledColor				= Color.FromArgb(38, 255, 255, 255);

		private Text2D positionText;
		private Text2D summaryText;
		private Text2D messageText;
		private Button2D restart;

		/// <summary>
		/// Empty when the restart button repeats this race; else the next race's location.
		/// </summary>
		private string location;
		public string Location
		{
			get { return location; }
			set { location = value; }
		}
		/// <summary>
		/// Passed with Location to the car plane; not read when the race repeats.
		/// </summary>
		private string track;
		public string Track
		{
			get { return track; }
			set { track = value; }
		}
		/// <summary>
		/// This property and the next three pass straight through to child objects, so they work
		/// only once the constructor has created them.
		/// </summary>
		public string PositionText
		{
			get { return positionText.Text; }
			set { positionText.Text = value; }
		}
		public string SummaryText
		{
			get { return summaryText.Text; }
			set { summaryText.Text = value; }
		}
		public string MessageText
		{
			get { return messageText.Text; }
			set { messageText.Text = value; }
		}
		public string RestartText
		{
			get { return restart.Text; }
			set { restart.Text = value; }
		}
		#endregion

		#region Construktoro(s)
		public PlaneSummary(string name, string textureFile): base(name, textureFile)
		{
			//title
			Size = new Size(500, 400);

			//summary_title
			Graph2D graph				= new Graph2D("summary_title", "data\\gui\\TIT_summary.dds");
			graph.Position				= new Point((int)((Size.Width - graph.Size.Width) * 0.5f), 1);
			AddChild(graph);

			positionText				= new Text2D("summary_position", "", "Impact", 60, 0, FontWeight.Normal);
			positionText.Color			= Color.FromArgb(200, 0, 0, 0);
			positionText.Position		= new Point(25, 50);
			positionText.Size			= new Size(80, 70);
			AddChild(positionText);

			summaryText					= new Text2D("summary_text", "", "Tahoma", 20, 0, FontWeight.Normal);
			summaryText.Color			= Color.FromArgb(200, 0, 0, 0);
			summaryText.Position		= new Point(110, 50);
			// With a width of 500 - 120 = 380 starting at x 110, the text ends at 490, leaving a
			// 10 pixel right margin.
			summaryText.Size			= new Size(Size.Width - 120, 170);
			summaryText.Format			= DrawTextFormat.WordBreak;
			AddChild(summaryText);

			messageText					= new Text2D("summary_message", "", "Tahoma", 22, 0, FontWeight.Bold);
			messageText.Color			= Color.FromArgb(200, 0, 0, 0);
			messageText.Position		= new Point(0, 225);
			messageText.Size			= new Size(Size.Width, 30);
			messageText.Format			= DrawTextFormat.Center;
			AddChild(messageText);

			//BT_restart, captioned by RestartText
			restart						= new Button2D("summary_restart", "data\\gui\\BT_blank.dds", "", "Impact", 24, 0, FontWeight.Normal);
			restart.SetTextColors(normalColor, overColor, pressedColor, disabledColor);
			// Sits two button heights plus 40 above the bottom. If both buttons have the same
			// height h, the menu button's top (400 - h - 20) lies 20 pixels below this one's
			// bottom.
			restart.Position			= new Point((int)((Size.Width - restart.Size.Width) * 0.5f), Size.Height - 2 * restart.Size.Height - 40);
			restart.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			restart.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(restart);
			restart.Clicked				+= new EventHandler(RestartClickedEventHandler);

			//BT_menu
			Button2D button				= new Button2D("summary_menu", "data\\gui\\BT_menu.dds");
			button.Position				= new Point((int)((Size.Width - button.Size.Width) * 0.5f), Size.Height - button.Size.Height - 20);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);
			button.Clicked				+= new EventHandler(MenuClickedEventHandler);
		}
		#endregion

		#region RestartClickedEventHandler
		/// <summary>
		/// Repeats the race when no next race is set; otherwise opens the car plane for it.
		/// </summary>
		private void RestartClickedEventHandler(object sender, EventArgs e)
		{
			// A Location never set stays null, which is not equal to "", so it takes the car plane
			// path; a repeat needs Location set to "".
			if (Location == "")
			{
				(GameWorld.Instance().CurrentLogic as LogicRace).RestartRace();
				Hide();
				return;
			}

			// The car plane is looked up by name, and its buttons are refreshed for the new
			// location before it shows.
			PlaneCar plane				= GameWorld.Instance().GetObject2D("plane_car") as PlaneCar;
			plane.Location				= Location;
			plane.Track					= Track;
			plane.Mode					= "race";
			plane.UpdateButtonStates();
			plane.Show();
			Hide();
		}
		#endregion
		#region MenuClickedEventHandler
		private void MenuClickedEventHandler(object sender, EventArgs e)
		{
			(GameWorld.Instance().GetObject2D("plane_menu") as Plane2D).Show();
			Hide();
		}
		#endregion
	}
}

/*
 * Lets the player pick one of four tracks of the location fixed at construction, then opens the
 * car plane with that location, the chosen track, and the Mode the caller set. The track buttons
 * are named "1" to "4". Those names serve both as track numbers and as GetChild keys in
 * UpdateButtonStates, which enables or disables each button from the game definition. The back
 * button returns to the location plane.
 */
using System;
using System.Drawing;

using Engine;
using Util = Engine.Util;

namespace CarDemoSample
{
	/// <summary>
	/// PlaneTrack.cs
	/// </summary>
	public class PlaneTrack : Plane2D
	{
		#region Private&Protected Members
		private string location;
		private string mode;
		public string Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode					= value;
			}
		}
		#endregion

		#region Construktoro(s)
		public PlaneTrack(string name, string textureFile, string location): base(name, textureFile)
		{
			this.location				= location;

			//title
			Size = new Size(380, 410);

			//tracks_title
			Graph2D graph				= new Graph2D("tracks_title", "data\\gui\\TIT_tracks.dds");
			graph.Position				= new Point((int)((Size.Width - graph.Size.Width) * 0.5f), 1);
			AddChild(graph);

			//BT_track1..4, laid out as the location buttons
			for (int i = 1; i <= 4; i++)
			{
				Button2D button			= new Button2D(i.ToString(), "data\\gui\\track" + i + ".dds");
				// Odd numbers go left and 1 and 2 go on top, giving a two by two grid: 1 at
				// (40,60), 2 at (200,60), 3 at (40,210), 4 at (200,210).
				button.Position			= new Point(i % 2 == 1 ? 40 : 200, i <= 2 ? 60 : 210);
				button.SoundOver		= new SoundEffect("data\\sound\\buttonover.wav");
				button.SoundClick		= new SoundEffect("data\\sound\\buttonclick.wav");
				AddChild(button);
				button.Clicked			+= new EventHandler(TrackClickedEventHandler);
			}

			//BT_back
			Button2D back				= new Button2D("back", "data\\gui\\BT_back.dds");
			back.Position				= new Point((int)((Size.Width - back.Size.Width) * 0.5f), Size.Height - back.Size.Height - 20);
			back.SoundOver				= new SoundEffect("data\\sound\\buttonover.wav");
			back.SoundClick				= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(back);
			back.Clicked				+= new EventHandler(BackClickedEventHandler);

			// Called here so the buttons match the game definition before the plane is first
			// shown.
			UpdateButtonStates();
		}
		#endregion

		#region TrackClickedEventHandler
		/// <summary>
		/// The button name ("1" to "4") becomes the track of the car plane, which opens next.
		/// </summary>
		private void TrackClickedEventHandler(object sender, EventArgs e)
		{
			PlaneCar plane				= GameWorld.Instance().GetObject2D("plane_car") as PlaneCar;
			plane.Location				= location;
			plane.Track					= (sender as Object2D).Name;
			// Copied as it stands; a Mode never set passes on null.
			plane.Mode					= Mode;
			plane.UpdateButtonStates();
			plane.Show();
			Hide();
		}
		#endregion
		#region BackClickedEventHandler
		private void BackClickedEventHandler(object sender, EventArgs e)
		{
			(GameWorld.Instance().GetObject2D("plane_location") as Plane2D).Show();
			Hide();
		}
		#endregion

		#region UpdateButtonStates
		/// <summary>
		/// A track whose level has an enable value of 0 in the game definition is disabled.
		/// </summary>
		public void UpdateButtonStates()
		{
			for (int i = 1; i <= 4; i++)
			{
				// For location L and i = 2 the path is "/game/levels/L2/enable", so the location
				// string and the track number are simply concatenated.
				if (CarDemo.GameDefinition.GetInt("/game/levels/" + location + i + "/enable") == 0)
				{
					(GetChild(i.ToString()) as Button2D).State	= Util.ButtonState.Disabled;
				}
				else
				{
					(GetChild(i.ToString()) as Button2D).State	= Util.ButtonState.Normal;
				}
			}
		}
		#endregion
	}
}

/*
 * Car-selection panel. The constructor lays out a title, four car buttons and a back button, and
 * disables each car whose enable flag in the game definition is 0. Clicking a car stores the
 * button's name as CarNumber, shows the "loading" panel and waits for its Activated event.
 * LoadLevel then replaces the current game logic with a training or race logic built from
 * Location, Track, CarNumber and Mode, and hides the loading panel. The begin sound plays when
 * that panel raises Deactivated. Location, Track and Mode are read by LoadLevel, so they must be
 * set before a car is clicked.
 */
using System;
using System.Drawing;

using Engine;
using Util = Engine.Util;

namespace CarDemoSample
{
	/// <summary>
	/// PlaneCar.cs
	/// </summary>
	public class PlaneCar : Plane2D
	{
		#region Private&Protected Members
		Color normalColor				= Color.FromArgb(153, 255, 255, 255);
		Color overColor					= Color.FromArgb(255, 255, 255, 255);
		Color pressedColor				= Color.FromArgb(153, 0, 0, 0);
		Color disabledColor				= Color.FromArgb(38, 255, 255, 255);

		private EventHandler loadLevelEventHandler;

		private SoundEffect soundBegin;

		private string location;
		public string Location
		{
			get
			{
				return location;
			}
			set
			{
				location				= value;
			}
		}
		private string track;
		public string Track
		{
			get
			{
				return track;
			}
			set
			{
				track					= value;
			}
		}
		private string carNumber;
		public string CarNumber
		{
			get
			{
				return carNumber;
			}
			set
			{
				carNumber				= value;
			}
		}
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
		public PlaneCar(string name, string textureFile): base(name, textureFile)
		{
			//title
			Size = new Size(380, 410);

			//car_title
			Graph2D graph				= new Graph2D("credits_title", "data\\gui\\TIT_cars.dds");
			graph.Position				= new Point((int)((Size.Width - graph.Size.Width) * 0.5f), 1);
			AddChild(graph);

			//BT_car1
			Button2D button				= new Button2D("1", "data\\gui\\car1.dds");
			// The car buttons form a 2x2 grid at x 40 and 200, y 60 and 210. Their names "1" to
			// "4" become CarNumber and are the keys UpdateButtonStates looks up.
			button.Position				= new Point(40, 60);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);

			if (CarDemo.GameDefinition.GetInt("/game/cars/car1/enable") == 0)
			{
				button.State			= Util.ButtonState.Disabled;
			}
			
			button.Clicked				+= new EventHandler(CarClickedEventHandler);

			//BT_car2
			button						= new Button2D("2", "data\\gui\\car2.dds");
			button.Position				= new Point(200, 60);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);

			if (CarDemo.GameDefinition.GetInt("/game/cars/car2/enable") == 0)
			{
				button.State			= Util.ButtonState.Disabled;
			}

			button.Clicked				+= new EventHandler(CarClickedEventHandler);

			//BT_car3
			button						= new Button2D("3", "data\\gui\\car3.dds");
			button.Position				= new Point(40, 210);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");

			if (CarDemo.GameDefinition.GetInt("/game/cars/car3/enable") == 0)
			{
				button.State			= Util.ButtonState.Disabled;
			}

			AddChild(button);
			
			button.Clicked				+= new EventHandler(CarClickedEventHandler);

			//BT_car4
			button						= new Button2D("4", "data\\gui\\car4.dds");
			button.Position				= new Point(200, 210);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");

			if (CarDemo.GameDefinition.GetInt("/game/cars/car4/enable") == 0)
			{
				button.State			= Util.ButtonState.Disabled;
			}

			AddChild(button);
			
			button.Clicked				+= new EventHandler(CarClickedEventHandler);

			//BT_back
			button						= new Button2D("race", "data\\gui\\BT_back.dds");
			// Centred horizontally, 20 pixels above the bottom edge; a 100-pixel-wide button on
			// this 380-pixel panel sits at x 140.
			button.Position				= new Point((int)((Size.Width - button.Size.Width) * 0.5f), Size.Height - button.Size.Height - 20);
			button.SoundOver			= new SoundEffect("data\\sound\\buttonover.wav");
			button.SoundClick			= new SoundEffect("data\\sound\\buttonclick.wav");
			AddChild(button);
			button.Clicked				+= new EventHandler(BackClickedEventHandler);

			//sounds:
			soundBegin					= new SoundEffect("data\\sound\\begin.wav");
			soundBegin.Volume			= 0.8f;
		}
		#endregion

		#region CarClickedEventHandler
		/// <summary>
		/// The handler is kept in a field so LoadLevel can remove this exact subscription.
		/// </summary>
		private void CarClickedEventHandler(object sender, EventArgs e)
		{
			CarNumber					= (sender as Object2D).Name;
			Plane2D plane				= (GameWorld.Instance().GetObject2D("loading") as Plane2D);
			loadLevelEventHandler		= new EventHandler(LoadLevel);
			plane.Activated				+= loadLevelEventHandler;
			plane.Show();
			Hide();
		}
		#endregion
		#region BackClickedEventHandler
		private void BackClickedEventHandler(object sender, EventArgs e)
		{
			(GameWorld.Instance().GetObject2D("plane_track_" + Location) as Plane2D).Show();
			Hide();
		}
		#endregion

		#region LoadLevel
		/// <summary>
		/// Unhooks itself first so a later showing of the loading panel does not build the level
		/// again, then hooks the begin sound to Deactivated. The old logic is disposed before the
		/// new one is made; a Mode other than "training" or "race" leaves CurrentLogic null.
		/// </summary>
		private void LoadLevel(object sender, EventArgs e)
		{
			Plane2D plane				= (GameWorld.Instance().GetObject2D("loading") as Plane2D);
			plane.Activated				-= loadLevelEventHandler;
			plane.Deactivated			+= new EventHandler(LoadingHideEventHandler);

			if (GameWorld.Instance().CurrentLogic != null)
			{
				GameWorld.Instance().CurrentLogic.Dispose();
				GameWorld.Instance().CurrentLogic	= null;
			}

			switch (Mode)
			{
				case "training":
					LogicTrening ltrening			= new LogicTrening();
					ltrening.Create(Location, Track, CarNumber);
					GameWorld.Instance().CurrentLogic	= ltrening;
					break;
				case "race":
					LogicRace lrace					= new LogicRace();
					lrace.Create(Location, Track, CarNumber);
					GameWorld.Instance().CurrentLogic	= lrace;
					break;
			}

			(GameWorld.Instance().GetObject2D("loading") as Plane2D).Hide();
		}
		#endregion
		#region LoadingHideEventHandler
		private void LoadingHideEventHandler(object sender, EventArgs e)
		{
			Plane2D plane				= (GameWorld.Instance().GetObject2D("loading") as Plane2D);
			// Removing a new delegate works because delegates for the same target and method
			// compare equal, so the sound plays once per load.
			plane.Deactivated			-= new EventHandler(LoadingHideEventHandler);

			soundBegin.Play();
		}
		#endregion

		#region UpdateButtonStates
		/// <summary>
		/// Re-reads the enable flags and sets each car button to Disabled or Normal, so unlike the
		/// constructor it can also re-enable a car.
		/// </summary>
		public void UpdateButtonStates()
		{
			if (CarDemo.GameDefinition.GetInt("/game/cars/car1/enable") == 0)
			{
				(GetChild("1") as Button2D).State	= Util.ButtonState.Disabled;
			}
			else
			{
				(GetChild("1") as Button2D).State	= Util.ButtonState.Normal;
			}
			if (CarDemo.GameDefinition.GetInt("/game/cars/car2/enable") == 0)
			{
				(GetChild("2") as Button2D).State	= Util.ButtonState.Disabled;
			}
			else
			{
				(GetChild("2") as Button2D).State	= Util.ButtonState.Normal;
			}
			if (CarDemo.GameDefinition.GetInt("/game/cars/car3/enable") == 0)
			{
				(GetChild("3") as Button2D).State	= Util.ButtonState.Disabled;
			}
			else
			{
				(GetChild("3") as Button2D).State	= Util.ButtonState.Normal;
			}
			if (CarDemo.GameDefinition.GetInt("/game/cars/car4/enable") == 0)
			{
				(GetChild("4") as Button2D).State	= Util.ButtonState.Disabled;
			}
			else
			{
				(GetChild("4") as Button2D).State	= Util.ButtonState.Normal;
			}
		}
		#endregion 
	}
}

using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CarDemoSample;
using Engine;
using Microsoft.DirectX;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the game once, the way CarDemo.Main joins it, and drives it as a user would: frames
	/// through CarDemo.OnFrameMove, mouse messages through CarDemo.OnMsgProc, keys through the
	/// window. The data files the game saves are put back afterwards.
	/// </summary>
	public class GameFixture : IDisposable
	{
		public Framework Framework;
		public CarDemo Game;
		public double Time;
		public bool MenuShownOnStart;
		public bool LogicMenuOnStart;
		public bool MusicPlayingOnStart;
		readonly string gameXml, optionsXml;

		public GameFixture()
		{
			Environment.CurrentDirectory = Path.GetDirectoryName(typeof(GameFixture).Assembly.Location);
			gameXml = File.ReadAllText("data/game.xml");
			optionsXml = File.ReadAllText("data/options.xml");

			Framework = new Framework();
			Game = new CarDemo(Framework);
			// CarDemo.Main hands the framework CarDemo's private handlers.
			Hook(Framework, "Disposing", "OnDestroyDevice");
			Hook(Framework, "DeviceLost", "OnLostDevice");
			Hook(Framework, "DeviceCreated", "OnCreateDevice");
			Hook(Framework, "DeviceReset", "OnResetDevice");
			Framework.SetWndProcCallback(Game.OnMsgProc);
			Framework.SetCallbackInterface(Game);
			Framework.Initialize(false, false, false);
			Framework.CreateWindow("tests");
			Hook(Framework.Window, "KeyDown", "OnKeyEvent");
			Framework.CreateDevice(0, false, 1024, 768, Game);
			ResourceCenter.Instance().Init(Framework.Window.Handle);
			GameWorld.Instance().Init(Framework.Window.Handle);
			Game.InitializeApplication();

			// The loading plane fades in, then the menu logic starts and the menu slides in.
			Frames(30);
			MenuShownOnStart = Plane("plane_menu").Status == Plane2D.OnStatus;
			LogicMenuOnStart = GameWorld.Instance().CurrentLogic is LogicMenu;
			MusicPlayingOnStart = CarDemo.MusicBackground.Status.Playing;
		}

		void Hook(object source, string eventName, string handler)
		{
			EventInfo e = source.GetType().GetEvent(eventName);
			e.AddEventHandler(source, Delegate.CreateDelegate(e.EventHandlerType, Game, handler));
		}

		public static Plane2D Plane(string name)
		{
			return GameWorld.Instance().GetObject2D(name) as Plane2D;
		}

		public void Frames(int count, float dT = 0.04f)
		{
			for (int i = 0; i < count; i++)
			{
				Time += dT;
				Game.OnFrameMove(Framework.Device, Time, dT);
			}
		}

		/// <summary>Frames until the condition holds, at most the given seconds of game time.</summary>
		public bool FramesUntil(Func<bool> condition, double seconds)
		{
			for (double t = 0; t < seconds; t += 0.04)
			{
				if (condition())
					return true;
				Frames(1);
			}
			return condition();
		}

		public void Message(NativeMethods.WindowMessage msg, int x, int y)
		{
			bool noFurtherProcessing = false;
			Game.OnMsgProc(Framework.Window.Handle, msg, IntPtr.Zero, new IntPtr((y << 16) | x), ref noFurtherProcessing);
		}

		/// <summary>Moves the mouse to the middle of the object, presses and releases.</summary>
		public void Click(Object2D target)
		{
			Vector3 centre = Vector3.TransformCoordinate(new Vector3(target.Size.Width / 2, target.Size.Height / 2, 0), target.Matrix);
			Message(NativeMethods.WindowMessage.MouseMove, (int)centre.X, (int)centre.Y);
			Message(NativeMethods.WindowMessage.LeftButtonDown, (int)centre.X, (int)centre.Y);
			Message(NativeMethods.WindowMessage.LeftButtonUp, (int)centre.X, (int)centre.Y);
		}

		/// <summary>Clicks a button of a plane once the plane is fully in, and lets its effects run.</summary>
		public void Click(string plane, string button)
		{
			Assert.True(FramesUntil(() => Plane(plane).Status == Plane2D.OnStatus, 3), plane + " is not shown");
			Click(Plane(plane).GetChild(button));
			Frames(25);
		}

		public void Key(Keys key, bool down)
		{
			string method = down ? "OnKeyDown" : "OnKeyUp";
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(Framework.Window, new object[] { new KeyEventArgs(key) });
		}

		/// <summary>Every screen off, the world running, no race or training.</summary>
		public void Reset()
		{
			foreach (string name in new string[] { "plane_menu", "plane_location", "plane_track_A", "plane_track_B",
				"plane_track_C", "plane_track_D", "plane_car", "plane_options", "plane_help", "plane_gameover",
				"plane_credits", "plane_summary", "plane_racemenu", "plane_exit", "loading" })
				Plane(name).Status = Plane2D.OffStatus;
			if (GameWorld.Instance().CurrentLogic is LogicRace || GameWorld.Instance().CurrentLogic is LogicTrening)
			{
				GameWorld.Instance().CurrentLogic.Dispose();
				GameWorld.Instance().CurrentLogic = null;
			}
			GameWorld.Instance().IsPause = false;
			File.WriteAllText("data/game.xml", gameXml);
			File.WriteAllText("data/options.xml", optionsXml);
			CarDemo.GameDefinition = new XmlConfig("data\\game.xml");
			CarDemo.GameOptions = new XmlConfig("data\\options.xml");
		}

		public void Dispose()
		{
			Reset();
			Framework.Dispose();
		}
	}

	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture>
	{
	}
}

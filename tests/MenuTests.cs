/*
 * Tests the menu screens through the shared game fixture. Each test starts from the fixture's
 * Reset, then shows a plane, clicks buttons at their centres and lets frames run. It checks plane
 * statuses, button states, volumes and the options saved to disk. The fixture belongs to the
 * "Game" collection, so every test in it drives the same running game instance.
 */
using System.Windows.Forms;
using CarDemoSample;
using Engine;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Xunit;

namespace Tests
{
	[Collection("Game")]
	public class MenuTests
	{
		readonly GameFixture game;

		public MenuTests(GameFixture game)
		{
			this.game = game;
			// xUnit builds a new instance of this class for each test while the fixture persists,
			// so without this Reset a plane left open by an earlier test could catch the clicks or
			// change what Escape does.
			game.Reset();
		}

		Button2D Button(string plane, string name)
		{
			return GameFixture.Plane(plane).GetChild(name) as Button2D;
		}

		[Fact]
		public void StartShowsTheMenuWithMenuLogicAndMusic()
		{
			// These flags were captured in the fixture's constructor after its first 30 frames,
			// because later tests change the menu, the logic and the music.
			Assert.True(game.MenuShownOnStart);
			Assert.True(game.LogicMenuOnStart);
			Assert.True(game.MusicPlayingOnStart);
		}

		[Fact]
		public void ExitYesDisposesTheFrameworkOnceThePlaneHides()
		{
			// A separate framework is used because the exit plane's yes button is expected to
			// dispose it; the fixture's own framework has to outlive every test.
			Framework framework = new Framework();
			framework.CreateWindow("exit");
			PlaneExit plane = new PlaneExit(framework, "plane_exit_test", "data\\gui\\aluminium.dds");
			plane.Effect = Plane2D.AlphaEffect;
			GameWorld.Instance().AddObject2D(plane);
			try
			{
				plane.Show();
				Assert.True(game.FramesUntil(() => plane.Status == Plane2D.OnStatus, 2));
				game.Click(plane.GetChild("exit_continue"));
				// The click alone leaves the window alive; disposal is expected only after the
				// plane has finished hiding.
				Assert.False(framework.Window.IsDisposed);
				Assert.True(game.FramesUntil(() => plane.Status == Plane2D.OffStatus, 2));
				Assert.True(framework.Window.IsDisposed);
			}
			finally
			{
				// Removing the plane in finally keeps a failed assertion from leaving it in the
				// shared world for later tests.
				GameWorld.Instance().RemoveObject2D("plane_exit_test");
			}
		}

		[Fact]
		public void OptionsArrowsStopAtTheEndsAndBackSavesThem()
		{
			GameFixture.Plane("plane_menu").Show();
			game.Click("plane_menu", "options");
			Assert.True(game.FramesUntil(() => GameFixture.Plane("plane_options").Status == Plane2D.OnStatus, 2));
			// Five clicks of sound_up go past the top end, yet the global volume stays at 1.
			for (int i = 0; i < 5; i++)
				game.Click(Button("plane_options", "sound_up"));
			Assert.Equal(1f, SoundEffect.GlobalVolume);
			game.Click(Button("plane_options", "music_down"));
			game.Click(Button("plane_options", "music_up"));
			// A down followed by an up leaves the music at -1500. The eight further downs then
			// stop at -5000 instead of going lower.
			Assert.Equal(-1500, CarDemo.MusicBackground.Volume);
			for (int i = 0; i < 8; i++)
				game.Click(Button("plane_options", "music_down"));
			Assert.Equal(-5000, CarDemo.MusicBackground.Volume);
			game.Click("plane_options", "race");

			// The file is read fresh from disk, so this checks what the race button wrote. The top
			// sound end is saved as 10, the bottom music end as 0, and the menu is shown again.
			XmlConfig saved = new XmlConfig("data\\options.xml");
			Assert.Equal(10, saved.GetInt("/options/sound"));
			Assert.Equal(0, saved.GetInt("/options/music"));
			Assert.Equal(Plane2D.OnStatus, GameFixture.Plane("plane_menu").Status);
		}

		[Fact]
		public void HelpAndCreditsShowTheirTexts()
		{
			GameFixture.Plane("plane_menu").Show();
			game.Click("plane_menu", "help");
			Assert.Equal(CarDemo.Loc.GetString("/loc/help/text"), (GameFixture.Plane("plane_help").GetChild("help_text") as Text2D).Text);
			game.Click("plane_help", "race");
			game.Click("plane_menu", "credits");
			Assert.Equal(CarDemo.Loc.GetString("/loc/credits/text"), (GameFixture.Plane("plane_credits").GetChild("credits_text") as Text2D).Text);
			Assert.Equal(Plane2D.OnStatus, GameFixture.Plane("plane_credits").Status);
		}

		[Fact]
		public void LocationAndCarButtonsFollowTheGameDefinition()
		{
			// These changes are made only in memory. Reset reloads the definition from the
			// restored file before the next test.
			CarDemo.GameDefinition.SetInt("/game/levels/B3/enable", 1);
			CarDemo.GameDefinition.SetInt("/game/cars/car3/enable", 1);
			GameFixture.Plane("plane_menu").Show();
			game.Click("plane_menu", "race");
			Assert.Equal(Engine.Util.ButtonState.Normal, Button("plane_location", "A").State);
			Assert.Equal(Engine.Util.ButtonState.Normal, Button("plane_location", "B").State);
			Assert.Equal(Engine.Util.ButtonState.Disabled, Button("plane_location", "C").State);
			game.Click("plane_location", "A");
			game.Click("plane_track_A", "1");
			// Car 2 stays disabled while car 3, enabled above, becomes selectable.
			Assert.Equal(Engine.Util.ButtonState.Disabled, Button("plane_car", "2").State);
			Assert.Equal(Engine.Util.ButtonState.Normal, Button("plane_car", "3").State);
		}

		[Fact]
		public void EscapeOpensTheMenuOnlyWhileNoOtherScreenIsOpen()
		{
			// After Reset every plane is off, so Escape alone must bring the menu in.
			game.Key(Keys.Escape, true);
			Assert.True(game.FramesUntil(() => GameFixture.Plane("plane_menu").Status == Plane2D.OnStatus, 2));

			game.Reset();
			GameFixture.Plane("plane_help").Show();
			// With help open, the 20 frames give the menu time to appear if Escape wrongly opened
			// it.
			game.Key(Keys.Escape, true);
			game.Frames(20);
			Assert.Equal(Plane2D.OffStatus, GameFixture.Plane("plane_menu").Status);
		}

		[Fact]
		public void RaceAndTrainingChoicesReachTheCarScreen()
		{
			foreach (string mode in new string[] { "race", "training" })
			{
				GameFixture.Plane("plane_menu").Show();
				// The menu's training button is named "trening", while PlaneCar.Mode is expected
				// to read "training".
				game.Click("plane_menu", mode == "race" ? "race" : "trening");
				game.Click("plane_location", "A");
				game.Click("plane_track_A", "1");
				PlaneCar car = GameFixture.Plane("plane_car") as PlaneCar;
				Assert.Equal(Plane2D.OnStatus, car.Status);
				Assert.Equal("A", car.Location);
				Assert.Equal("1", car.Track);
				Assert.Equal(mode, car.Mode);
				// Resetting inside the loop makes the second pass start from closed screens.
				game.Reset();
			}
		}

		[Fact]
		public void DisabledTrackIgnoresAClick()
		{
			PlaneTrack track = GameFixture.Plane("plane_track_A") as PlaneTrack;
			// Button states are rebuilt from the definition that Reset restored. Track 2 is
			// expected to be disabled, so clicking it must leave the track plane on and the car
			// plane off.
			track.UpdateButtonStates();
			track.Show();
			game.Click("plane_track_A", "2");
			Assert.Equal(Plane2D.OnStatus, track.Status);
			Assert.Equal(Plane2D.OffStatus, GameFixture.Plane("plane_car").Status);
		}
	}
}

/*
 * Drives races and training sessions, either from the car screen as a player would or by creating
 * a LogicRace or LogicTrening and making it current. Laps are produced by moving the player's car
 * with StayOnGround across the level at z = 10 and z = 160. A few frames then run so the contacts
 * can register. The tests check HUD texts, the summary plane, opponent progress and the records
 * saved in data/game.xml. Each test begins with the fixture's Reset, which disposes a running race
 * or training logic and restores the data files.
 */
using System;
using System.Windows.Forms;
using CarDemoSample;
using Engine;
using Microsoft.DirectX;
using Xunit;

namespace Tests
{
	[Collection("Game")]
	public class RaceTests
	{
		readonly GameFixture game;

		public RaceTests(GameFixture game)
		{
			this.game = game;
			game.Reset();
		}

		static CarInputable Car
		{
			// Looked up on every access, so after a restart or a new load it returns whatever root
			// object is named car at that moment.
			get { return GameWorld.Instance().GetRootObject("car") as CarInputable; }
		}

		static Text2D Hud(string description, string value)
		{
			return GameWorld.Instance().GetObject2D(description).GetChild(value) as Text2D;
		}

		/// <summary>Loads the level as PlaneCar.LoadLevel does.</summary>
		static Logic Load(Logic logic)
		{
			if (logic is LogicRace)
				(logic as LogicRace).Create("A", "1", "1");
			else
				(logic as LogicTrening).Create("A", "1", "1");
			// Making the logic current is what lets the fixture's frames drive it, and it lets
			// Reset dispose it afterwards.
			GameWorld.Instance().CurrentLogic = logic;
			return logic;
		}

		/// <summary>Puts the car on a line of the level for a few frames, heading up the first lane
		/// but beside the computer cars' paths.</summary>
		void Cross(float z)
		{
			// An x of -9 below z = 100 and -12 from there on keeps the car in the first lane
			// beside the computer cars. The identity rotation points it toward +z, and three
			// frames let the crossing register.
			Car.StayOnGround(z < 100 ? -9 : -12, z, 0, Matrix.Identity);
			game.Frames(3);
		}

		[Fact]
		public void RaceFromTheCarScreenCountsLapsAndAWinOpensTheNextTrack()
		{
			// Put back to true in finally, whatever happens in the test.
			CarDemo.isDemo = false;
			try
			{
				PlaneCar plane = GameFixture.Plane("plane_car") as PlaneCar;
				plane.Location = "A";
				plane.Track = "1";
				plane.Mode = "race";
				plane.UpdateButtonStates();
				plane.Show();
				Assert.True(game.FramesUntil(() => plane.Status == Plane2D.OnStatus, 2));
				game.Click(plane.GetChild("1"));

				// The level loads while the loading plane is up, then the countdown starts the race.
				Assert.True(game.FramesUntil(() => GameWorld.Instance().CurrentLogic is LogicRace, 3));
				// The logic is already a race while the loading plane is still not off.
				Assert.NotEqual(Plane2D.OffStatus, GameFixture.Plane("loading").Status);
				// Input stays off until the countdown ends, which can take up to 10 seconds below.
				Assert.False(Car.ActiveInput);
				Assert.True(game.FramesUntil(() => Car.ActiveInput, 10));
				Assert.Equal(CarAI.CarAIState.Race, (GameWorld.Instance().GetRootObject("opponent1") as CarAI).State);

				// The first pass over the start line begins the race without counting a lap.
				Cross(10);
				Assert.Equal("0/3", Hud("race_lap_desc", "race_lap").Text);
				for (int lap = 1; lap <= 3; lap++)
				{
					game.Frames(10);
					// Each lap is a visit to the far line at z = 160 and a return over the start
					// line, so three rounds finish the race.
					Cross(160);
					Cross(10);
					Assert.Equal(lap + "/3", Hud("race_lap_desc", "race_lap").Text);
				}

				PlaneSummary summary = GameFixture.Plane("plane_summary") as PlaneSummary;
				Assert.True(game.FramesUntil(() => summary.Status == Plane2D.OnStatus, 2));
				Assert.Equal("1", summary.PositionText);
				Assert.Contains(CarDemo.Loc.GetString("/loc/race/summarytime"), summary.SummaryText);
				Assert.Equal(CarDemo.Loc.GetString("/loc/race/newtrack"), summary.MessageText);
				Assert.Equal(CarDemo.Loc.GetString("/loc/race/nextrace"), summary.RestartText);
				// The win moves the summary on to track 2 and saves level A2 as enabled.
				Assert.Equal("2", summary.Track);
				Assert.Equal(1, new XmlConfig("data\\game.xml").GetInt("/game/levels/A2/enable"));
			}
			finally
			{
				CarDemo.isDemo = true;
			}
		}

		[Fact]
		public void EveryComputerCarDrivesItsPathRoundOverTheStartLine()
		{
			Load(new LogicRace());
			CarAI[] opponents = new CarAI[3];
			for (int i = 0; i < opponents.Length; i++)
				opponents[i] = GameWorld.Instance().GetRootObject("opponent" + (i + 1)) as CarAI;
			// 0 on the grid, 1 over the start line, 2 round the far end and down the second lane, 3 over the start line again
			int[] stage = new int[opponents.Length];
			(GameWorld.Instance().GetRootObject("start") as PhysicalModel).Contacted += delegate(object sender, EventArgs e)
			{
				// The contact may come from a child part, so the walk climbs to the root car
				// before matching it against the opponents.
				Object3D root = sender as Object3D;
				while (root.Parent != null)
					root = root.Parent;
				int i = Array.IndexOf(opponents, root);
				// Only even stages advance here. Repeated contacts while a car sits on the line
				// leave stage 1 at 1, and only the crossing after the far end turns 2 into 3.
				if (i >= 0 && stage[i] % 2 == 0)
					stage[i]++;
			};
			Assert.True(game.FramesUntil(() => opponents[0].State == CarAI.CarAIState.Race, 10));
			bool lapped = game.FramesUntil(delegate
			{
				for (int i = 0; i < opponents.Length; i++)
					if (stage[i] == 1 && opponents[i].Translate.X > 20 && opponents[i].Translate.Z < 120)
						stage[i] = 2;
				return Array.TrueForAll(stage, s => s == 3);
			}, 60);
			Assert.True(lapped, "stages " + string.Join(", ", stage));
		}

		[Fact]
		public void TrainingLapsGiveLastAndBestTimesAndSaveARecord()
		{
			// A record of 500 seconds shows as 08:20.00, since 8 × 60 + 20 = 500.
			CarDemo.GameDefinition.SetFloat("/game/levels/A1/record", 500f);
			Load(new LogicTrening());
			Assert.Equal("08:20.00", Hud("trening_record_desc", "trening_record").Text);

			Cross(10);
			// From the start crossing to the return crossing takes about 3 + 25 + 3 frames of 0.04
			// s, roughly 1.24 s. That shows as 00:01 and is saved in place of the 500 s record.
			game.Frames(25);
			Cross(160);
			Cross(10);
			string firstLap = Hud("trening_last_desc", "trening_last").Text;
			Assert.StartsWith("00:01.", firstLap);
			Assert.Equal(firstLap, Hud("trening_best_desc", "trening_best").Text);
			Assert.Equal(firstLap, Hud("trening_record_desc", "trening_record").Text);
			float saved = new XmlConfig("data\\game.xml").GetFloat("/game/levels/A1/record");
			Assert.InRange(saved, 1f, 2f);

			// a slower lap is the last one, not the best
			game.Frames(75);
			Cross(160);
			Cross(10);
			Assert.StartsWith("00:03.", Hud("trening_last_desc", "trening_last").Text);
			Assert.Equal(firstLap, Hud("trening_best_desc", "trening_best").Text);
			Assert.Equal(saved, new XmlConfig("data\\game.xml").GetFloat("/game/levels/A1/record"));
		}

		[Fact]
		public void WrongWayShowsAfterSevenSecondsAgainstThePath()
		{
			Load(new LogicTrening());
			// Turned by pi, the car faces -z, against the path.
			Car.StayOnGround(0, 100, 0, Matrix.RotationY((float)Math.PI));
			Text2D wrongWay = GameWorld.Instance().GetObject2D("trening_wrongway") as Text2D;
			game.Key(Keys.Up, true);
			try
			{
				game.Frames(12);
			}
			finally
			{
				game.Key(Keys.Up, false);
			}
			Assert.True(Car.Velocity.Length() > 1f);
			// The 12 driving frames plus these 140 make about 6.1 s with no sign; 50 more frames
			// reach about 8.1 s, past the seven-second mark.
			game.Frames(140);
			Assert.Equal(0, wrongWay.Color.A);
			game.Frames(50);
			Assert.True(wrongWay.Color.A > 0);
		}

		/// <summary>After one frame the first countdown plane still fades in; after ten it fades out.</summary>
		[Theory]
		[InlineData(1)]
		[InlineData(10)]
		public void EscapeInARaceOpensThePauseMenuAndContinueResumesTheCountdown(int framesBeforeEscape)
		{
			Load(new LogicRace());
			game.Frames(framesBeforeEscape);
			game.Key(Keys.Escape, true);
			Plane2D raceMenu = GameFixture.Plane("plane_racemenu");
			Assert.True(game.FramesUntil(() => raceMenu.Status == Plane2D.OnStatus, 2));
			Assert.True(GameWorld.Instance().IsPause);
			// 200 frames, or 8 s, pass while paused, and input must stay off because the countdown
			// is halted.
			game.Frames(200);
			Assert.False(Car.ActiveInput);

			// Continue clears the pause at once. The plane then hides and the countdown resumes
			// until input comes on.
			game.Click(raceMenu.GetChild("continue"));
			Assert.False(GameWorld.Instance().IsPause);
			Assert.True(game.FramesUntil(() => raceMenu.Status == Plane2D.OffStatus, 2));
			Assert.True(game.FramesUntil(() => Car.ActiveInput, 10));
		}

		[Fact]
		public void SummaryRestartWithNoNextRaceRestartsThisOne()
		{
			LogicRace race = Load(new LogicRace()) as LogicRace;
			Assert.True(game.FramesUntil(() => Car.ActiveInput, 10));
			// The car is moved off the grid so the restart can be seen putting it back.
			Cross(60);

			PlaneSummary summary = GameFixture.Plane("plane_summary") as PlaneSummary;
			// With no location and the restart caption, the restart button is expected to restart
			// this race rather than load another.
			summary.Location = "";
			summary.RestartText = CarDemo.Loc.GetString("/loc/race/restart");
			summary.Show();
			game.Click("plane_summary", "summary_restart");
			Assert.Equal(Plane2D.OffStatus, summary.Status);
			Assert.False(Car.ActiveInput);
			// Back on the grid, between z = -6 and -2, with the lap count cleared and input off
			// until a new countdown ends.
			Assert.InRange(Car.Translate.Z, -6f, -2f);
			Assert.Equal("0/3", Hud("race_lap_desc", "race_lap").Text);
			Assert.True(game.FramesUntil(() => Car.ActiveInput, 10));
		}
	}
}

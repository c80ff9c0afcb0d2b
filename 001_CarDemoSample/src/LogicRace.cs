/*
 * Runs a timed three-lap race against up to three AI cars. Create loads the level XML for a
 * location and track, builds the scene, HUD texts, countdown planes and sounds, then calls
 * RestartRace to place the cars and start the countdown. Countdown planes drive startCounter down
 * through their Activated and Deactivated events until StartRace hands control to the player.
 * Crossings of the start line are scored in opponentsTimes for the AI cars and through
 * PlayerCheckPoint for the player, which is gated by the midpoint line. Update advances the race
 * clock, watches for wrong-way driving and fades HUD texts, and RaceEnd unlocks tracks and fills
 * the summary plane.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace CarDemoSample
{
  public class LogicRace : Engine.Logic
  {
    private const int totalLap = 3;
    private const int maxOpponents = 3;

    private Engine.XmlConfig config;
    /// <summary>
    /// Counts Update calls; the wrong-way check runs when it is a multiple of 10 and the HUD
    /// refresh when it is even.
    /// </summary>
    private int frameCounter;
    private bool racingInProgress;
    private Engine.CarInputable car;
    private Engine.Text2D timerText;
    private Engine.Text2D lapText;
    private Engine.Text2D positionText;
    private Engine.Text2D lastText;
    private Engine.Text2D speedText;
    private Engine.Text2D timerDesc;
    private Engine.Text2D lapDesc;
    private Engine.Text2D positionDesc;
    private Engine.Text2D lastDesc;
    private Engine.Text2D speedDesc;
    /// <summary>
    /// Armed by StartRace or by the midpoint line and cleared by each counted start-line crossing,
    /// so a lap counts only after the car has reached the midpoint since the last crossing.
    /// </summary>
    private bool timerState;
    /// <summary>
    /// Zero keeps Update from running the timer display and the fades; StartRace sets it, and the
    /// player's first counted crossing sets it again, so every lastTime is measured from that
    /// crossing.
    /// </summary>
    private double startTime;
    /// <summary>
    /// Race clock built by summing dT in Update, independent of the time argument Update receives.
    /// </summary>
    private double currTime;
    private double lastTime;
    /// <summary>
    /// Counted start-line crossings so far; 0 before the first, and the value also indexes the
    /// matching row of opponentsTimes.
    /// </summary>
    private int playerLap;
    /// <summary>
    /// Holds 3 down to 0 during the countdown and names the start_ plane to show next; below 0 the
    /// race is running, and -2 marks a countdown paused by the race menu.
    /// </summary>
    private int startCounter;
    private string location;
    private string track;
    private string carNumber;
    /// <summary>
    /// Row i holds a track point in column 0 and the forward direction there in column 1, as Update
    /// compares them with the car's position and direction.
    /// </summary>
    private Vector3[,] trackPoints;
    private float wrongWayDuration;
    private Engine.Text2D wrongWay;
    private Engine.SoundEffect soundWinner;
    private Engine.SoundEffect soundStart;
    private Engine.SoundEffect soundBeep;
    private int currentCameraNum;

    public bool RacingInProgress
    {
      get { return racingInProgress; }
    }

    public string Location
    {
      get { return location; }
    }

    public string Track
    {
      get { return track; }
    }

    public string CarNumber
    {
      get { return carNumber; }
    }

    /// <summary>
    /// Names of the objects this race added to the world; LevelBuilder fills them and Create
    /// appends the countdown planes, and Dispose removes and disposes each one by name.
    /// </summary>
    private ArrayList objects2D = new ArrayList();
    private ArrayList objects3D = new ArrayList();
    private int alphaTimers = 175;
    /// <summary>
    /// Row = lap index, column = opponent number minus 1; row 0 is the opponent's first start-line
    /// crossing and float.MaxValue means not reached yet.
    /// </summary>
    private float[,] opponentsTimes = new float[totalLap + 1, maxOpponents];
    /// <summary>
    /// Result of the latest wrong-way check; while false, wrongWayDuration grows and the midpoint
    /// cannot arm the lap timer.
    /// </summary>
    private bool wrongWayLastTimeOk = true;
    private bool raceMenuOn = false;

    public LogicRace()
    {
    }

    public void Create(string location, string track, string carNumber)
    {
      Engine.GameWorld world = Engine.GameWorld.Instance();
      this.location = location;
      this.track = track;
      this.carNumber = carNumber;
      // For location "A" and track "2" this loads data\LocationA\Level2.xml.
      config = new Engine.XmlConfig("data\\Location" + location + "\\Level" + track + ".xml");
      int graphicsDetails = CarDemo.GameOptions.GetInt("/options/graphics", 10);
      LevelBuilder level = new LevelBuilder(config, objects2D, objects3D);

      level.CreateModels();
      level.CreateLine("start").Contacted += new EventHandler(StartContactedEventHandler);
      level.CreateLine("midpoint").Contacted += new EventHandler(MidPointContactedEventHandler);

      car = new Engine.CarInputable("car");
      car.Create(LevelBuilder.CarSpecFile(carNumber), graphicsDetails);
      car.Location = location;
      level.AddObject3D(car);

      // Opponent nodes are indexed from 1 and capped at maxOpponents; the names opponent1,
      // opponent2 and so on are how GetOpponent finds these cars later.
      for (int i = 1; i <= Math.Min(config.GetNumNodes("/level/opponent"), maxOpponents); i++)
      {
        Engine.CarAI opponent = new Engine.CarAI("opponent" + i);
        opponent.Create(LevelBuilder.CarSpecFile(config.GetString("/level/opponent[" + i + "]/car")), graphicsDetails);
        level.AddObject3D(opponent);
      }

      trackPoints = level.ReadTrackPoints();

      timerDesc = level.CreateText("race_timer_desc", CarDemo.Loc.GetString("/loc/race/time"), 20, null);
      timerDesc.Position = new Point(10, 2);
      timerText = level.CreateText("race_timer", "00:00.00", 36, timerDesc);
      speedDesc = level.CreateText("race_speed_desc", CarDemo.Loc.GetString("/loc/race/speed"), 20, null);
      speedText = level.CreateText("race_speed", "0", 36, speedDesc);
      positionDesc = level.CreateText("race_position_desc", CarDemo.Loc.GetString("/loc/race/position"), 20, null);
      positionText = level.CreateText("race_position", "", 36, positionDesc);
      lastDesc = level.CreateText("race_last_desc", CarDemo.Loc.GetString("/loc/race/yourtime"), 20, null);
      lastText = level.CreateText("race_last", "", 36, lastDesc);
      lapDesc = level.CreateText("race_lap_desc", CarDemo.Loc.GetString("/loc/race/lap"), 20, null);
      lapText = level.CreateText("race_lap", "", 36, lapDesc);
      timerText.Position = speedText.Position = new Point(0, 20);
      // Alpha 0 hides the position and last-time texts until PlayerCheckPoint makes them opaque;
      // Update then fades them out again.
      positionDesc.Color = positionText.Color = lastDesc.Color = lastText.Color = Color.FromArgb(0, 255, 255, 255);

      wrongWay = level.CreateWrongWay("race_wrongway", CarDemo.Loc.GetString("/loc/race/wrongway"));

      Engine.ResourceCenter.Instance().ScreenSizeChanged += new EventHandler(ScreenSizeChanged);
      // Called once by hand so the HUD is laid out for the current screen size before any resize
      // event arrives.
      ScreenSizeChanged(null, EventArgs.Empty);

      // The countdown planes chain through their events: each shown plane hides itself once in,
      // and each hidden one shows the next.
      for (int i = 0; i <= 3; i++)
      {
        // Four planes, start_0 to start_3; startCounter picks which one
        // DeactivatedCounterEventHandler shows next.
        Engine.Plane2D plane = new Engine.Plane2D("start_" + i, "data\\gui\\start_" + i + ".dds");
        plane.Effect = Engine.Plane2D.AlphaEffect;
        plane.Activated += new EventHandler(ActivatedCounterEventHandler);
        plane.Deactivated += new EventHandler(DeactivatedCounterEventHandler);
        world.AddObject2D(plane);
        objects2D.Add(plane.Name);
      }

      soundWinner = new Engine.SoundEffect("data\\sound\\winner.wav");
      soundStart = new Engine.SoundEffect("data\\sound\\start.wav");
      soundBeep = new Engine.SoundEffect("data\\sound\\beep.wav");

      world.CurrentCamera = car;
      world.IsPause = false;
      // The countdown begins only here, after every HUD text and plane it touches exists.
      RestartRace();
    }

    private static Engine.CarAI GetOpponent(int opponentNumber)
    {
      // The as cast yields null when the object is not a CarAI; callers skip null slots because a
      // level can define fewer than three opponents.
      return Engine.GameWorld.Instance().GetRootObject("opponent" + opponentNumber) as Engine.CarAI;
    }

    private void ActivatedCounterEventHandler(object sender, EventArgs e)
    {
      Engine.Plane2D plane = sender as Engine.Plane2D;
      plane.Speed = 1f;
      plane.Hide();

      // A plane that finishes while the race menu pauses the countdown leaves the counter at -2,
      // so closing the menu restarts the countdown instead of the race starting behind it.
      if (startCounter == -2)
        return;

      // Trace from RestartRace: start_3 finishes and the counter drops to 2 with a beep, then
      // start_2 to 1 and start_1 to 0, each with a beep; start_0 drops it to -1, which starts the
      // race.
      if (--startCounter < 0)
      {
        StartRace();
        return;
      }
      soundBeep.Play();
    }

    private void StartRace()
    {
      car.ActiveInput = true;
      // Resetting every slot to float.MaxValue clears the previous race's times; until the first
      // call the array is all zeros, so opponent crossings are ignored.
      InitOpponentsTimes();

      for (int i = 1; i <= maxOpponents; i++)
      {
        Engine.CarAI opponent = GetOpponent(i);
        if (opponent != null)
          opponent.State = Engine.CarAI.CarAIState.Race;
      }

      soundStart.Play();
      // Makes the HUD timer run from now, and setting timerState lets the player's first
      // start-line contact count without a midpoint pass.
      startTime = currTime;
      timerState = true;
    }

    private void DeactivatedCounterEventHandler(object sender, EventArgs e)
    {
      if (startCounter >= 0)
      {
        Engine.Plane2D plane = Engine.GameWorld.Instance().GetObject2D("start_" + startCounter) as Engine.Plane2D;
        plane.Speed = 10f;
        plane.Show();
      }
    }

    /// <summary>
    /// Returns the player and opponents to their configured grid positions, puts every opponent in
    /// Wait and resets the lap, timer, countdown and wrong-way state before showing the first
    /// countdown plane.
    /// </summary>
    public void RestartRace()
    {
      racingInProgress = true;
      car.ActiveInput = false;
      playerLap = 0;

      car.StayOnGround(config.GetFloat("/level/car/x"), config.GetFloat("/level/car/z"), config.GetFloat("/level/car/y"),
        Matrix.RotationYawPitchRoll(config.GetFloat("/level/car/rotx"), config.GetFloat("/level/car/roty"), config.GetFloat("/level/car/rotz")));

      for (int i = 1; i <= maxOpponents; i++)
      {
        Engine.CarAI opponent = GetOpponent(i);
        if (opponent == null)
          continue;

        string node = "/level/opponent[" + i + "]/";
        opponent.StayOnGround(config.GetFloat(node + "x"), config.GetFloat(node + "z"), config.GetFloat(node + "y"),
          Matrix.RotationYawPitchRoll(config.GetFloat(node + "rotx"), config.GetFloat(node + "roty"), config.GetFloat(node + "rotz")));
        // Each opponent's track file is resolved relative to the folder of the level XML.
        opponent.LoadTrack(config.Folder + "\\" + config.GetString(node + "track"));
        opponent.State = Engine.CarAI.CarAIState.Wait;
      }

      // Zero halts the timer display and the HUD fades in Update until StartRace sets a real start
      // time.
      startTime = 0d;
      timerText.Text = "00:00.00";
      lapText.Text = "0/" + totalLap;
      startCounter = 3;
      wrongWayDuration = 0f;
      wrongWayLastTimeOk = true;

      Engine.ResourceCenter resources = Engine.ResourceCenter.Instance();
      resources.Device.ShowCursor(false);
      // Hides the cursor and parks it 30 pixels inside the bottom-right corner of the screen.
      resources.Device.SetCursorPosition(resources.ScreenSize.Width - 30, resources.ScreenSize.Height - 30, true);

      // With startCounter at 3 this shows start_3, which starts the event chain of the countdown.
      DeactivatedCounterEventHandler(null, EventArgs.Empty);
    }

    private void StartContactedEventHandler(object sender, EventArgs e)
    {
      Engine.Object3D root = sender as Engine.Object3D;
      // Contact can come from a child object, so the loop climbs to the root before comparing it
      // with the player car and the opponents.
      while (root.Parent != null)
        root = root.Parent;

      if (root == car)
      {
        PlayerCheckPoint();
        return;
      }

      for (int i = 1; i <= maxOpponents; i++)
      {
        if (root != Engine.GameWorld.Instance().GetRootObject("opponent" + i))
          continue;

        // For an opponent that first crossed at 2.0 s, a touch at 5.0 s is lap 1 and only 3 s
        // later, so it is ignored; only gaps over 10 s count. int.MaxValue after the final lap
        // fails the totalLap test.
        int lap = GetCurrentOpponentLap(i);
        if (lap == 0)
        {
          OpponentCheckPoint(i);
        }
        else if (lap <= totalLap && currTime - startTime - opponentsTimes[lap - 1, i - 1] > 10d)
        {
          OpponentCheckPoint(i);
        }
      }
    }

    private int GetCurrentOpponentLap(int opponentNumber)
    {
      for (int lap = 0; lap <= totalLap; lap++)
      {
        if (opponentsTimes[lap, opponentNumber - 1] == float.MaxValue)
          return lap;
      }
      return int.MaxValue;
    }

    private void OpponentCheckPoint(int opponentNumber)
    {
      int lap = GetCurrentOpponentLap(opponentNumber);
      Engine.CarAI opponent = GetOpponent(opponentNumber);

      // Ambition is set when the opponent's crossing count is below the player's, that is, when it
      // is behind.
      opponent.Ambition = lap < playerLap;
      opponentsTimes[lap, opponentNumber - 1] = (float)(currTime - startTime);

      // Once the entry for row totalLap, the finish crossing, has been written, the opponent stops
      // racing.
      if (lap >= totalLap)
        opponent.State = Engine.CarAI.CarAIState.Wait;
    }

    private void InitOpponentsTimes()
    {
      for (int lap = 0; lap <= totalLap; lap++)
      {
        for (int i = 1; i <= maxOpponents; i++)
          opponentsTimes[lap, i - 1] = float.MaxValue;
      }
    }

    private float GetBestOpponentTime(int lap)
    {
      float best = float.MaxValue;
      for (int i = 1; i <= maxOpponents; i++)
        best = Math.Min(opponentsTimes[lap, i - 1], best);
      return best;
    }

    /// <summary>
    /// Called before playerLap is incremented, so it compares opponents on the same crossing; with
    /// lastTime 95.2 and opponent times 93.0, MaxValue and 97.1 the result is 2.
    /// </summary>
    private int GetPosition()
    {
      int position = 1;
      for (int i = 1; i <= maxOpponents; i++)
      {
        if (opponentsTimes[playerLap, i - 1] < lastTime)
          position++;
      }
      return position;
    }

    private void MidPointContactedEventHandler(object sender, EventArgs e)
    {
      Engine.Object3D root = sender as Engine.Object3D;
      while (root.Parent != null)
        root = root.Parent;

      // Passing the midpoint while the latest check saw the car facing against the track does not
      // arm the lap.
      if (root == car && !timerState && wrongWayLastTimeOk)
        timerState = true;
    }

    private void PlayerCheckPoint()
    {
      if (!timerState)
        return;

      timerState = false;
      // Shows the laps completed before this crossing: "0/3" at the first crossing and "3/3" at
      // the fourth, which ends the race.
      lapText.Text = "" + (playerLap <= totalLap ? playerLap : totalLap) + "/" + totalLap;

      if (playerLap > 0)
      {
        // startTime is set only at the first crossing, so this is the total race time so far, not
        // the time of one lap.
        lastTime = currTime - startTime;
        lastText.Text = FormatTime(lastTime);
        lastText.Color = Color.FromArgb(255, 255, 255, 255);
        lastDesc.Text = CarDemo.Loc.GetString("/loc/race/yourtime");

        // When an opponent already has a time for this crossing, the HUD shows how far the player
        // trails the fastest one instead of the player's own time.
        if (GetBestOpponentTime(playerLap) < float.MaxValue)
        {
          lastText.Text = FormatDiff(GetBestOpponentTime(playerLap) - lastTime);
          lastText.Color = Color.FromArgb(255, 255, 150, 150);
          lastDesc.Text = CarDemo.Loc.GetString("/loc/race/timetofirst");
        }

        positionText.Text = GetPosition().ToString();
        // Restores full alpha while keeping each colour's RGB; Update then takes one alpha step
        // every second frame, so the texts vanish after about 510 frames.
        positionText.Color = Color.FromArgb(255, positionText.Color);
        positionDesc.Color = Color.FromArgb(255, positionDesc.Color);
        lastDesc.Color = Color.FromArgb(255, lastDesc.Color);

        if (playerLap == totalLap)
          RaceEnd();
      }
      else
      {
        // The first crossing restarts the race clock from the line.
        startTime = currTime;
      }

      playerLap++;
    }

    private void RaceEnd()
    {
      bool gameOver = false;
      bool newTrackUnlocked = false;
      racingInProgress = false;

      // Unlocking runs only for a win when CarDemo.isDemo is false. Track 4 ends a location, so
      // location "B" unlocks level C1 and car3 (from 'B' - 'A' + 2), while location "A" track "2"
      // unlocks A3. Each unlock is saved only if it was still 0.
      if (GetPosition() == 1 && !CarDemo.isDemo)
      {
        int trackNumber = Convert.ToInt32(Track, 10);
        if (trackNumber == 4)
        {
          string nextLocation = ((char)(Location[0] + 1)).ToString();
          if (Location != "D")
          {
            string levelKey = "/game/levels/" + nextLocation + 1 + "/enable";
            if (CarDemo.GameDefinition.GetInt(levelKey) == 0)
            {
              CarDemo.GameDefinition.SetInt(levelKey, 1);
              CarDemo.GameDefinition.SetInt("/game/cars/car" + (Location[0] - 'A' + 2) + "/enable", 1);
              CarDemo.GameDefinition.Save();
              newTrackUnlocked = true;
            }
          }
          else
          {
            // Winning track 4 of location D ends the game, and the summary is then skipped.
            gameOver = true;
          }
        }
        else
        {
          string levelKey = "/game/levels/" + Location + (trackNumber + 1) + "/enable";
          if (CarDemo.GameDefinition.GetInt(levelKey) == 0)
          {
            CarDemo.GameDefinition.SetInt(levelKey, 1);
            CarDemo.GameDefinition.Save();
            newTrackUnlocked = true;
          }
        }
      }

      car.ActiveInput = false;
      // Removes player control and zeroes wheel velocity so the car coasts instead of driving on.
      car.WheelVelocity = 0f;

      for (int i = 1; i <= maxOpponents; i++)
      {
        Engine.CarAI opponent = GetOpponent(i);
        if (opponent != null)
          opponent.State = Engine.CarAI.CarAIState.Wait;
      }

      if (GetPosition() == 1)
        soundWinner.Play();

      if (gameOver)
      {
        (Engine.GameWorld.Instance().GetObject2D("plane_gameover") as Engine.Plane2D).Show();
        return;
      }

      PlaneSummary summary = Engine.GameWorld.Instance().GetObject2D("plane_summary") as PlaneSummary;
      // The race distance is three times the length of opponent 1's path. Average speed converts
      // units per second to km/h with 3.6; for example, 4500 m in 180 s is 25 m/s, or 90.00 km/h.
      float distance = totalLap * CalculateTrackDistance();

      summary.PositionText = GetPosition().ToString();
      summary.SummaryText = string.Concat(new object[]
      {
        "\n",
        CarDemo.Loc.GetString("/loc/race/summarytime"),
        FormatTime(lastTime),
        GetPosition() > 1 ? "[" + FormatDiff(GetBestOpponentTime(playerLap) - lastTime) + "]" : "",
        "\n",
        CarDemo.Loc.GetString("/loc/race/summarylaps"),
        totalLap,
        "\n",
        CarDemo.Loc.GetString("/loc/race/summaryopponents"),
        config.GetNumNodes("/level/opponent"),
        "\n",
        CarDemo.Loc.GetString("/loc/race/summarydistance"),
        string.Format("{0:.00}", distance),
        " m\n",
        CarDemo.Loc.GetString("/loc/race/summaryaveragespeed"),
        string.Format("{0:.00}", 3.6 * distance / lastTime),
        " km/h"
      });
      summary.MessageText = newTrackUnlocked ? CarDemo.Loc.GetString("/loc/race/newtrack") : "";

      // After a win the summary gets the next location and track, and Location and Track stay
      // empty otherwise or when location D has no next one.
      if (GetPosition() == 1 && !CarDemo.isDemo)
      {
        string nextLocation = "";
        string nextTrack = "";
        int trackNumber = Convert.ToInt32(Track, 10);
        if (trackNumber == 4)
        {
          if (Location != "D")
          {
            nextLocation = ((char)(Location[0] + 1)).ToString();
            nextTrack = "1";
          }
        }
        else
        {
          nextLocation = Location;
          nextTrack = (trackNumber + 1).ToString();
        }

        summary.Location = nextLocation;
        summary.Track = nextTrack;
        summary.RestartText = CarDemo.Loc.GetString("/loc/race/nextrace");
      }
      else
      {
        summary.Location = "";
        summary.Track = "";
        summary.RestartText = CarDemo.Loc.GetString("/loc/race/restart");
      }

      summary.Show();
    }

    private float CalculateTrackDistance()
    {
      float distance = 0f;
      Engine.XmlConfig trackConfig = new Engine.XmlConfig(config.Folder + "\\" + config.GetString("/level/opponent[ 1 ]/track"));

      // Points are indexed from 1 and each pass adds the distance from point i to point i + 1 in
      // the XZ plane, so height is ignored and no closing segment back to point 1 is added; points
      // (0,0), (3,4) and (3,10) give 5 + 6 = 11, and fewer than two points give 0.
      for (int i = 1; i < trackConfig.GetNumNodes("/track/point"); i++)
      {
        Vector3 from = new Vector3(trackConfig.GetFloat("/track/point[" + i + "]/x"), 0f, trackConfig.GetFloat("/track/point[" + i + "]/z"));
        Vector3 to = new Vector3(trackConfig.GetFloat("/track/point[" + (i + 1) + "]/x"), 0f, trackConfig.GetFloat("/track/point[" + (i + 1) + "]/z"));
        distance += (from - to).Length();
      }
      return distance;
    }

    /// <summary>
    /// Anchors the speed label 90 pixels from the right edge and stacks the other three labels at
    /// 150, 100 and 50 pixels above the bottom; at 1024x768 the speed label sits at (934, 2).
    /// </summary>
    private void ScreenSizeChanged(object sender, EventArgs e)
    {
      Size screenSize = Engine.ResourceCenter.Instance().ScreenSize;
      speedDesc.Position = new Point(screenSize.Width - 90, 2);
      positionDesc.Position = new Point(10, screenSize.Height - 150);
      lastDesc.Position = new Point(10, screenSize.Height - 100);
      lapDesc.Position = new Point(10, screenSize.Height - 50);
    }

    public override void Dispose()
    {
      Engine.GameWorld world = Engine.GameWorld.Instance();
      world.CurrentCamera = null;

      // Each name is looked up before removal so the object can still be disposed after the world
      // drops it.
      foreach (string name in objects3D)
      {
        Engine.Object3D object3D = world.GetRootObject(name);
        world.RemoveRootObject(name);
        object3D.Dispose();
      }

      foreach (string name in objects2D)
      {
        Engine.Object2D object2D = world.GetObject2D(name);
        world.RemoveObject2D(name);
        object2D.Dispose();
      }

      if (ShadowMapId != null)
        Engine.ResourceCenter.Instance().DisposeTexture(ShadowMapId);

      // A new delegate for the same instance and method compares equal to the one added in Create,
      // so this removes that subscription.
      Engine.ResourceCenter.Instance().ScreenSizeChanged -= new EventHandler(ScreenSizeChanged);
    }

    /// <summary>
    /// Pads 0 to 9 with a leading zero; 100 or more stays three digits.
    /// </summary>
    private static string TwoDigits(int value)
    {
      return (value > 9 ? "" : "0") + value;
    }

    /// <summary>
    /// For 83.456 s: minutes 1, seconds 23, hundredths 45, giving "01:23.45".
    /// </summary>
    private string FormatTime(double dt)
    {
      int minutes = (int)(dt / 60d);
      int seconds = (int)(dt % 60d);
      int hundredths = (int)((dt - (int)dt) * 100d);
      return TwoDigits(minutes) + ":" + TwoDigits(seconds) + "." + TwoDigits(hundredths);
    }

    /// <summary>
    /// Each part is taken as an absolute value and prefixed with "+", so -4.5 s becomes
    /// "+00:04.50".
    /// </summary>
    private string FormatDiff(double dt)
    {
      int minutes = (int)Math.Abs(dt / 60d);
      int seconds = (int)Math.Abs(dt % 60d);
      int hundredths = (int)Math.Abs((dt - (int)dt) * 100d);
      return "+" + TwoDigits(minutes) + ":" + TwoDigits(seconds) + "." + TwoDigits(hundredths);
    }

    /// <summary>
    /// Values of 1 or less show as 0, and a value Convert.ToInt32 rejects also leaves 0; otherwise
    /// it rounds to the nearest integer.
    /// </summary>
    private string FormatSpeed(double v)
    {
      int speed = 0;
      try
      {
        if (v > 1d)
          speed = Convert.ToInt32(v);
      }
      catch
      {
      }
      return speed.ToString();
    }

    public override void Update(double time, float dT)
    {
      currTime += dT;
      if (!wrongWayLastTimeOk)
        wrongWayDuration += dT;

      Engine.ResourceCenter.Instance().Device.ShowCursor(false);

      // frameCounter is incremented further down, so this check runs on frames 0, 10, 20 and so
      // on.
      if (frameCounter % 10 == 0)
      {
        for (int i = 0; i < trackPoints.GetLength(0); i++)
        {
          // Finds the first track point within a squared distance of 27, about 5.2 units; if none
          // is that close, the previous wrong-way state stays unchanged.
          if ((car.Translate - trackPoints[i, 0]).LengthSq() < 27f)
          {
            if (Vector3.Dot(trackPoints[i, 1], car.Direction) > 0f)
            {
              wrongWayDuration = 0f;
              wrongWayLastTimeOk = true;
            }
            else
            {
              wrongWayLastTimeOk = false;
            }
            break;
          }
        }
      }

      // After more than 7 s of wrong-way driving the warning fades in by 2 alpha per frame until
      // it reaches 200; any other time it is hidden at once.
      if (wrongWayDuration > 7f)
      {
        if (wrongWay.Color.A < 200)
          wrongWay.Color = Color.FromArgb(wrongWay.Color.A + 2, 255, 255, 255);
      }
      else
      {
        wrongWay.Color = Color.FromArgb(0, 255, 255, 255);
      }

      if (++frameCounter % 2 == 0)
      {
        if (startTime != 0d)
        {
          // The timer stops updating when input is disabled, so after RaceEnd it keeps the final
          // time shown.
          if (car.ActiveInput)
            timerText.Text = FormatTime(currTime - startTime);

          if (lastText.Color.A > 0)
          {
            lastText.Color = Color.FromArgb(lastText.Color.A - 1, lastText.Color);
            lastDesc.Color = Color.FromArgb(lastDesc.Color.A - 1, lastDesc.Color);
          }

          if (positionText.Color.A > 0)
          {
            positionText.Color = Color.FromArgb(positionText.Color.A - 1, positionText.Color);
            positionDesc.Color = Color.FromArgb(positionDesc.Color.A - 1, positionDesc.Color);
          }
        }

        // Velocity length times 3.6 converts per-second speed to km/h for display.
        speedText.Text = FormatSpeed(car.Velocity.Length() * 3.6);
      }
    }

    public override void Input(double time, float dT)
    {
    }

    public override void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp)
    {
      // Only Escape key-down is handled, and only while the countdown is running or paused, since
      // a started race has startCounter at -1.
      if (!isKeyDown || key != Keys.Escape)
        return;

      Engine.Plane2D raceMenu = Engine.GameWorld.Instance().GetObject2D("plane_racemenu") as Engine.Plane2D;
      if (raceMenu.Status == Engine.Plane2D.OnStatus)
      {
        // Escape while the race menu is on and the countdown is paused restarts the countdown from
        // start_3.
        if (startCounter == -2)
        {
          startCounter = 3;
          DeactivatedCounterEventHandler(null, EventArgs.Empty);
        }
      }
      else if (startCounter >= 0)
      {
        // Escape during the countdown with the menu not on marks it paused, so the next plane that
        // finishes its fade-in stops the chain.
        startCounter = -2;
      }
    }

    public override IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
    {
      return IntPtr.Zero;
    }
  }
}

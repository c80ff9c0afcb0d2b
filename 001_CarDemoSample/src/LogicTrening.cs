/*
 * Runs one training session on a track. Create loads the level XML, places a car driven by the
 * player, builds the on-screen texts and hooks the start and midpoint lines. Update then runs each
 * frame: it adds frame time to currTime, checks the car's heading against the track points every
 * 10th frame to drive the wrong-way warning, and every 2nd frame refreshes the timer and speed and
 * fades the lap texts. A start-line contact closes a lap only after a midpoint contact has
 * re-armed it. ResetTimer compares each lap with the session best and the saved record.
 */
using System;
using System.Drawing;
using System.Windows.Forms;//KeyUp ...
using System.Collections;					//ArrayList
using Microsoft.DirectX.Direct3D;
using Engine;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;

namespace CarDemoSample
{
	/// <summary>
	/// LogicTrening.cs
	/// </summary>
	public class LogicTrening : Logic
	{
		#region Private&Protected Members
		/// <summary>
		/// Names of the objects the level builder registers in the game world; Dispose looks up
		/// each name and removes that object.
		/// </summary>
		private ArrayList objects2D		= new ArrayList();
		private ArrayList objects3D		= new ArrayList();

		XmlConfig config;

		private int frameCounter		= 0;
		private CarInputable car;

		private int alphaTimers			= 175;//0-255

		private Text2D timerText;
		private Text2D bestText;
		private Text2D recordText;
		private Text2D lastText;
		private Text2D speedText;

		private Text2D timerDesc;
		private Text2D bestDesc;
		private Text2D recordDesc;
		private Text2D lastDesc;
		private Text2D speedDesc;

		/// <summary>
		/// True while the next start-line contact should close a lap. ResetTimer clears it and only
		/// a midpoint contact sets it again, so crossing the start line back and forth does not
		/// count as a lap.
		/// </summary>
		private bool timerState			= false;
		/// <summary>
		/// The currTime value at the last start-line crossing; 0 means no lap has begun, which
		/// hides the timer and skips lap results.
		/// </summary>
		private double startTime		= 0;

		/// <summary>
		/// Sum of every dT passed to Update since Create; lap times are differences of this value.
		/// </summary>
		private double currTime			= 0;

		private double bestTime			= 0;
		private double recordTime		= 0;
		private double lastTime			= 0;

		#region WrongWay
		private bool wrongWayLastTimeOk	= true;
		private float wrongWayDuration	= 0;
		/// <summary>
		/// Column 0 holds a point on the track and column 1 the direction of travel there.
		/// </summary>
		private Vector3[,] trackPoints;
		private Text2D wrongWay;
		#endregion

		private string location;
		private string track;
		private string carNumber;

		private int currentCameraNum;

		#region Properties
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
		#endregion

		#region Sounds
		private SoundEffect soundRecord;
		#endregion

		#endregion

		#region Main and OpenGL Functions

		#region Constructor(s)
		public LogicTrening()
		{
		}
		#endregion

		#region Create
		/// <summary>
		/// Builds the level, the car and the texts; the clock starts at the first crossing of the
		/// start line.
		/// </summary>
		public void Create(string location, string track, string carNumber)
		{
			this.location		= location;
			this.track			= track;
			this.carNumber		= carNumber;
			// The path is built from the location and track values; for example "1" and "2" give
			// data\Location1\Level2.xml.
			config				= new XmlConfig("data\\Location" + location + "\\Level" + track + ".xml");

			LevelBuilder level	= new LevelBuilder(config, objects2D, objects3D);

			level.CreateModels();
			level.CreateLine("start").Contacted		+= new EventHandler(StartContactedEventHandler);
			level.CreateLine("midpoint").Contacted	+= new EventHandler(MidPointContactedEventHandler);

			car					= new CarInputable("car");
			car.Create(LevelBuilder.CarSpecFile(carNumber), CarDemo.GameOptions.GetInt("/options/graphics", 10));
			car.Location		= location;
			level.AddObject3D(car);
			car.StayOnGround(config.GetFloat("/level/car/x"), config.GetFloat("/level/car/z"), config.GetFloat("/level/car/y"),
				Matrix.RotationYawPitchRoll(config.GetFloat("/level/car/rotx"), config.GetFloat("/level/car/roty"), config.GetFloat("/level/car/rotz")));
			car.ActiveInput		= true;

			trackPoints			= level.ReadTrackPoints();

			timerDesc			= level.CreateText("trening_timer_desc", CarDemo.Loc.GetString("/loc/training/time"), 20, null);
			timerDesc.Position	= new Point(10, 2);
			timerText			= level.CreateText("trening_timer", "00:00.00", 36, timerDesc);
			speedDesc			= level.CreateText("trening_speed_desc", CarDemo.Loc.GetString("/loc/training/speed"), 20, null);
			speedText			= level.CreateText("trening_speed", "0", 36, speedDesc);
			// Both value texts get (0, 20). Each was created with its description text as the last
			// argument, and ScreenSizeChanged moves only the descriptions.
			timerText.Position	= speedText.Position	= new Point(0, 20);
			lastDesc			= level.CreateText("trening_last_desc", CarDemo.Loc.GetString("/loc/training/last"), 20, null);
			lastText			= level.CreateText("trening_last", "", 36, lastDesc);
			bestDesc			= level.CreateText("trening_best_desc", CarDemo.Loc.GetString("/loc/training/best"), 20, null);
			bestText			= level.CreateText("trening_best", "", 36, bestDesc);
			recordDesc			= level.CreateText("trening_record_desc", CarDemo.Loc.GetString("/loc/training/record"), 20, null);
			recordText			= level.CreateText("trening_record", "", 36, recordDesc);
			// The last-lap texts start fully transparent and appear only when a lap ends. The best
			// and record texts rest at alphaTimers and rise to 255 when they change.
			lastDesc.Color		= lastText.Color	= Color.FromArgb(0, 255, 255, 255);
			bestText.Color		= recordText.Color	= Color.FromArgb(alphaTimers, 255, 255, 255);

			wrongWay			= level.CreateWrongWay("trening_wrongway", CarDemo.Loc.GetString("/loc/training/wrongway"));

			ResourceCenter.Instance().ScreenSizeChanged		+= new EventHandler(ScreenSizeChanged);
			// Called once directly so the descriptions are placed for the current screen before
			// the first frame.
			ScreenSizeChanged(null, EventArgs.Empty);

			soundRecord			= new SoundEffect("data\\sound\\record.wav");

			// a saved record is shown from the start; the first full lap always becomes the best
			recordTime			= CarDemo.GameDefinition.GetFloat("/game/levels/" + location + track + "/record");
			if (recordTime > 0)
			{
				recordText.Text	= FormatTime(recordTime);
			}
			bestTime			= double.MaxValue;
			// Armed from the start so the first start-line contact reaches ResetTimer.
			timerState			= true;

			GameWorld.Instance().CurrentCamera	= car;
			GameWorld.Instance().IsPause		= false;
		}
		#endregion

		#region StartContactedEventHandler
		private void StartContactedEventHandler(object sender, EventArgs e)
		{
			if (timerState == true)
				ResetTimer();
		}
		#endregion
		#region MidPointContactedEventHandler
		private void MidPointContactedEventHandler(object sender, EventArgs e)
		{
			if (timerState == false)
			{
				timerState		= true;
			}
		}
		#endregion

		#region ResetTimer
		/// <summary>
		/// On the first crossing (startTime 0) only the start time is set. After that, the lap is
		/// shown at full opacity and checked against the best and record. Example: startTime 40.0
		/// and currTime 112.5 give 72.5, shown as 01:12.50.
		/// </summary>
		private void ResetTimer()
		{
			timerState			= false;
			if (startTime != 0)
			{
				lastTime		= currTime - startTime;
				lastText.Text	= FormatTime(lastTime);
				lastText.Color	= Color.FromArgb(255, lastText.Color.R, lastText.Color.G, lastText.Color.B);
				lastDesc.Color	= Color.FromArgb(255, lastDesc.Color.R, lastDesc.Color.G, lastDesc.Color.B);
				
				// Create seeds bestTime with double.MaxValue, so the first full lap is always the
				// best.
				if (lastTime < bestTime)
				{
					bestTime		= lastTime;
					bestText.Text	= FormatTime(bestTime);
					bestText.Color	= Color.FromArgb(255, bestText.Color.R, bestText.Color.G, bestText.Color.B);

					// A record of 0 means none is stored, so any best lap becomes the record; it
					// is saved at once.
					if ((recordTime == 0) || (bestTime < recordTime))
					{
						recordTime		= bestTime;
						recordText.Text	= FormatTime(recordTime);
						recordText.Color= Color.FromArgb(255, recordText.Color.R, recordText.Color.G, recordText.Color.B);

						soundRecord.Play();

						CarDemo.GameDefinition.SetFloat("/game/levels/" + Location + Track + "/record", (float)recordTime);
						CarDemo.GameDefinition.Save();
					}
				}
			}
			// Set in every case so the next lap is timed from this crossing.
			startTime			= currTime;
		}
		#endregion

		#region ScreenSizeChanged
		/// <summary>
		/// Anchors the descriptions to the screen edges: speed 90 pixels in from the right; last,
		/// best and record 150, 100 and 50 pixels above the bottom.
		/// </summary>
		private void ScreenSizeChanged(object sender, EventArgs e)
		{
			speedDesc.Position	= new Point(ResourceCenter.Instance().ScreenSize.Width - 90, 2);
			lastDesc.Position	= new Point(10, ResourceCenter.Instance().ScreenSize.Height - 150);
			bestDesc.Position	= new Point(10, ResourceCenter.Instance().ScreenSize.Height - 100);
			recordDesc.Position	= new Point(10, ResourceCenter.Instance().ScreenSize.Height - 50);
		}
		#endregion
		#region Dispose
		/// <summary>
		/// Each name is looked up, removed from the world, then its object is disposed. Removing a
		/// new delegate for the same method matches the one added in Create.
		/// </summary>
		public override void Dispose()
		{
			GameWorld.Instance().CurrentCamera	= null;
			foreach (string tmp in objects3D)
			{
				Object3D obj			= GameWorld.Instance().GetRootObject(tmp);
				GameWorld.Instance().RemoveRootObject(tmp);
				obj.Dispose();
			}
			foreach (string tmp in objects2D)
			{
				Object2D obj			= GameWorld.Instance().GetObject2D(tmp);
				GameWorld.Instance().RemoveObject2D(tmp);
				obj.Dispose();
			}
			
			if (ShadowMapId != null)
			{
				ResourceCenter.Instance().DisposeTexture(ShadowMapId);
			}
			
			ResourceCenter.Instance().ScreenSizeChanged		-= new EventHandler(ScreenSizeChanged);
		}
		#endregion

		#region FormatTime
		/// <summary>
		/// Truncates rather than rounds and zero-pads each part below 10. Example: 75.456 gives 1,
		/// 15 and 45, so "01:15.45"; 6000 seconds or more give three minute digits.
		/// </summary>
		private string FormatTime(double dt)
		{
			int minute			= (int)(dt / 60);
			int sec				= (int)(dt % 60);
			int hun				= (int)((dt - (int)dt) * 100);
			return (((minute > 9) ? "" : "0") + minute) + ":" + (((sec > 9) ? "" : "0") + sec) + "." + (((hun > 9) ? "" : "0") + hun);
		}
		#endregion
		#region FormatSpeed
		/// <summary>
		/// Speeds of 1 or less show "0". An exception from Convert.ToInt32 (overflow, NaN) also
		/// leaves 0. Halves round to even, so 12.5 gives 12.
		/// </summary>
		private string FormatSpeed(double v)
		{
			int ret						= 0;
			try
			{
				if (v > 1)
				{
					ret					= Convert.ToInt32(v);
				}
			}
			catch
			{}
			return ret.ToString();
		}
		#endregion

		#region Update
		public override void Update(double time, float dT)
		{
			currTime			+= dT;

			#region WrongWay
			// Time grows every frame, but the heading is sampled only every 10th frame.
			if (wrongWayLastTimeOk == false)
			{
				wrongWayDuration	+= dT;
			}
			#endregion

			ResourceCenter.Instance().Device.ShowCursor(false);

			if (frameCounter % 10 == 0)
			{
				#region WrongWay
				// Length counts both columns, so shifting right by one gives the row count (40
				// points: Length 80, 40 passes). Only the first point within squared distance 27
				// is tested; if none is that close, the previous state stays.
				for (int i = 0; i < (trackPoints.Length >> 1); i++)
				{
					if ((car.Translate - trackPoints[i,0]).LengthSq() < 27)
					{
						// A positive dot product means the car points within 90 degrees of the
						// track direction.
						if (Vector3.Dot(trackPoints[i,1], car.Direction) > 0)
						{
							wrongWayDuration			= 0;
							wrongWayLastTimeOk			= true;
							break;
						}
						wrongWayLastTimeOk				= false;
						break;
					}
				}
				#endregion
			}

			// The warning shows at alpha 100 only after more than 7 units of dT heading the wrong
			// way.
			if (wrongWayDuration > 7)
			{
				wrongWay.Color			= Color.FromArgb(100, 255, 255, 255);
			}
			else
			{
				wrongWay.Color			= Color.FromArgb(  0, 255, 255, 255);
			}

			// The counter is increased here, after the wrong-way test above, so both gates read
			// the same sequence of frames. Texts refresh on every 2nd frame.
			if (++frameCounter % 2 == 0)
			{
				if (startTime != 0)
				{
					timerText.Text		= FormatTime(currTime - startTime);
					// Alpha drops by 1 per refresh: the last-lap texts go from 255 to 0 in 255
					// refreshes (510 frames), and best and record fall to alphaTimers in 80
					// refreshes.
					if (lastText.Color.A > 0)
					{
						lastText.Color	= Color.FromArgb(lastText.Color.A - 1, lastText.Color.R, lastText.Color.G, lastText.Color.B);
						lastDesc.Color	= Color.FromArgb(lastDesc.Color.A - 1, lastDesc.Color.R, lastDesc.Color.G, lastDesc.Color.B);
					}
					if (bestText.Color.A > alphaTimers)
					{
						bestText.Color	= Color.FromArgb(bestText.Color.A - 1, bestText.Color.R, bestText.Color.G, bestText.Color.B);
					}
					if (recordText.Color.A > alphaTimers)
					{
						recordText.Color= Color.FromArgb(recordText.Color.A - 1, recordText.Color.R, recordText.Color.G, recordText.Color.B);
					}
				}

				// 3.6 is the factor from metres per second to kilometres per hour.
				speedText.Text			= FormatSpeed(car.Velocity.Length() * 3.6);
			}
		}
		#endregion

		#region Input
		public override void Input(double time, float dT)
		{
		}
		#endregion

		#region OnKeyEvent
		public override void OnKeyEvent(System.Windows.Forms.Keys key, bool isKeyDown, bool isKeyUp)
		{
			if (isKeyDown)
			{
			}
		}
		#endregion

		#region OnMsgProc
		public override IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
		{
			return IntPtr.Zero;
		}
		#endregion

		#endregion
	}
}

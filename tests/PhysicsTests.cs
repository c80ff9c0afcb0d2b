using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Engine;
using Microsoft.DirectX;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The ODE binding as the engine uses it: models and cars added to the world, moved by
	/// GameWorld.Update through the game's frames. Each test builds its own static ground far from
	/// the others, since the world has no level while no race runs.
	/// </summary>
	[Collection("Game")]
	public class PhysicsTests
	{
		const string CarSpec = "data\\Cars\\Car1\\car.xml";
		readonly GameFixture game;
		readonly List<Object3D> added = new List<Object3D>();

		public PhysicsTests(GameFixture game)
		{
			this.game = game;
			game.Reset();
		}

		void RemoveAll()
		{
			foreach (Object3D obj in added)
			{
				GameWorld.Instance().RemoveRootObject(obj.Name);
				obj.Dispose();
			}
			added.Clear();
		}

		PhysicalModel Box(string name, float w, float h, float d, bool dynamic, Vector3 at)
		{
			PhysicalModel box = new PhysicalModel(name);
			box.CreatePhysicalBox(1f, w, h, d, dynamic);
			box.Translate = at;
			GameWorld.Instance().AddRootObject(box);
			added.Add(box);
			return box;
		}

		/// <summary>Creates the car from the spec and stands it on a flat static ground whose top is y = 0.</summary>
		T OnGround<T>(T car, float x, float z, float yaw) where T : Car
		{
			Box(car.Name + "_ground", 200, 1, 200, false, new Vector3(x, -0.5f, z));
			car.Create(CarSpec, 0);
			GameWorld.Instance().AddRootObject(car);
			added.Add(car);
			car.StayOnGround(x, z, 0, Matrix.RotationY(yaw));
			return car;
		}

		static Vector3 Flat(Vector3 v)
		{
			return new Vector3(v.X, 0, v.Z);
		}

		static void Near(Matrix expected, Matrix actual)
		{
			float[] e = { expected.M11, expected.M12, expected.M13, expected.M21, expected.M22, expected.M23, expected.M31, expected.M32, expected.M33, expected.M41, expected.M42, expected.M43 };
			float[] a = { actual.M11, actual.M12, actual.M13, actual.M21, actual.M22, actual.M23, actual.M31, actual.M32, actual.M33, actual.M41, actual.M42, actual.M43 };
			for (int i = 0; i < e.Length; i++)
				Assert.True(Math.Abs(e[i] - a[i]) < 1e-4, "element " + i + ": expected " + e[i] + ", got " + a[i]);
		}

		[Fact]
		public void StaticBoxHoldsADroppedBoxUnlessItsCollideBitsAreZero()
		{
			try
			{
				PhysicalModel floor = Box("phys_floor", 4, 1, 4, false, new Vector3(100, 0, 0));
				PhysicalModel box = Box("phys_box", 1, 1, 1, true, new Vector3(100, 3, 0));
				PhysicalModel trigger = Box("phys_trigger", 4, 1, 4, false, new Vector3(120, 0, 0));
				PhysicalModel through = Box("phys_through", 1, 1, 1, true, new Vector3(120, 3, 0));
				trigger.CollideBits = 0;
				List<object> senders = new List<object>();
				trigger.Contacted += delegate(object sender, EventArgs e) { senders.Add(sender); };

				game.Frames(75);

				// The box rests on the floor: half the floor's height plus half its own.
				Assert.InRange(box.Translate.Y, 0.95f, 1.05f);
				Assert.InRange(box.Translate.X, 99.9f, 100.1f);
				Assert.True(box.OdeBody.Velocity.Length() < 0.05f, "still moving: " + box.OdeBody.Velocity);
				Assert.Equal(box.Translate.Y, box.Matrix.M42, 4);
				// The trigger heard of the box it touched, and let it fall through.
				Assert.NotEmpty(senders);
				Assert.All(senders, s => Assert.Same(through, s));
				Assert.True(through.Translate.Y < -2, "stopped at " + through.Translate.Y);
				// A model never given a shape has nothing to free.
				new PhysicalModel("phys_shapeless").Dispose();
			}
			finally
			{
				RemoveAll();
			}
		}

		[Fact]
		public void RotatedBoxKeepsItsRotationAndItsMatrixFollowsTheBody()
		{
			try
			{
				PhysicalModel box = Box("phys_turned", 2, 1, 1, true, Vector3.Empty);
				box.Rotation = Matrix.RotationY(0.7f);
				box.Translate = new Vector3(140, 20, -3);
				Near(Matrix.RotationY(0.7f), box.Rotation);
				Near(Matrix.RotationY(0.7f) * Matrix.Translation(140, 20, -3), box.Matrix);

				// Falling freely, it keeps its rotation while the matrix follows the body down.
				game.Frames(10);
				Assert.True(box.Translate.Y < 19, "did not fall: " + box.Translate.Y);
				Near(Matrix.RotationY(0.7f), box.Rotation);
				Near(Matrix.RotationY(0.7f) * Matrix.Translation(box.Translate), box.Matrix);
			}
			finally
			{
				RemoveAll();
			}
		}

		[Fact]
		public void CappedCylinderRollsDownASlopeAboutItsAxis()
		{
			try
			{
				PhysicalModel slope = Box("phys_slope", 30, 1, 10, false, new Vector3(3000, 0, 0));
				slope.Rotation = Matrix.RotationZ(-0.35f);
				// Lying across the slope, along z; a solid roller gains about two thirds of a sliding speed.
				PhysicalModel roller = new PhysicalModel("phys_roller");
				roller.CreatePhysicalCylinder(1f, 0.5f, 3f, true);
				roller.Translate = new Vector3(2990, 5, 0);
				GameWorld.Instance().AddRootObject(roller);
				added.Add(roller);
				game.Frames(60);
				Assert.True(roller.OdeBody.Velocity.Length() > 3, "speed " + roller.OdeBody.Velocity.Length());
			}
			finally
			{
				RemoveAll();
			}
		}

		[Fact]
		public void CarDrivenByWheelVelocityMovesAlongItsDirection()
		{
			try
			{
				Car car = OnGround(new Car("phys_auto"), 1000, 0, 0.5f);
				Vector3 start = car.Translate;
				car.WheelVelocity = 1e4f;
				// Clamped to the top wheel speed: 100 km/h on a back wheel of radius 0.4.
				Assert.Equal(100 * 0.2777778f / 0.4f, car.WheelVelocity, 2);
				car.WheelVelocity = 20;
				game.Frames(50);

				Vector3 heading = new Vector3((float)Math.Sin(0.5), 0, (float)Math.Cos(0.5));
				Assert.True(Vector3.Dot(Vector3.Normalize(Flat(car.Direction)), heading) > 0.999f, "direction " + car.Direction);
				Vector3 moved = Flat(car.Translate - start);
				Assert.True(moved.Length() > 3, "moved " + moved);
				Assert.True(Vector3.Dot(Vector3.Normalize(moved), heading) > 0.99f, "moved " + moved);
			}
			finally
			{
				RemoveAll();
			}
		}

		[Fact]
		public void CarInputableSpeedsUpAndSteersLeftWithTheArrowKeys()
		{
			try
			{
				CarInputable car = OnGround(new CarInputable("phys_player"), 2000, 0, 0);
				car.ActiveInput = true;
				game.Frames(25);
				Vector3 start = car.Translate;
				Assert.True(car.Velocity.Length() < 0.1f, "not settled: " + car.Velocity);
				try
				{
					game.Key(Keys.Up, true);
					game.Key(Keys.Left, true);
					game.Frames(30);
				}
				finally
				{
					game.Key(Keys.Up, false);
					game.Key(Keys.Left, false);
				}

				Assert.True(car.Velocity.Length() > 2, "speed " + car.Velocity.Length());
				Assert.True(car.Translate.Z - start.Z > 0.5f, "moved " + (car.Translate - start));
				// Left turns a car heading +Z toward -X.
				Assert.True(car.WheelCurrentAngle > 0.3f, "wheels at " + car.WheelCurrentAngle);
				Assert.True(car.Direction.X < -0.1f, "direction " + car.Direction);
				Assert.True(car.Translate.X < start.X, "moved " + (car.Translate - start));

				// Up while Down still brakes drives on: the brake leaves no wheel locked.
				float braked;
				try
				{
					game.Key(Keys.Down, true);
					game.Frames(5);
					braked = car.Velocity.Length();
					game.Key(Keys.Up, true);
					game.Frames(25);
				}
				finally
				{
					game.Key(Keys.Up, false);
					game.Key(Keys.Down, false);
				}
				Assert.True(car.Velocity.Length() > braked + 1, "speed " + braked + " then " + car.Velocity.Length());
			}
			finally
			{
				RemoveAll();
			}
		}

		[Fact]
		public void CarAIInRaceHeadsForItsFirstPathPoint()
		{
			try
			{
				// Path 1 starts at (0, 20); the car stands 60 behind it, turned 1.2 rad to the right.
				CarAI car = OnGround(new CarAI("phys_opponent"), 0, -40, 1.2f);
				car.LoadTrack("data\\LocationA\\path1.xml");
				car.State = CarAI.CarAIState.Race;
				Vector3 point = new Vector3(0, 0, 20);
				game.Frames(75);

				Vector3 toPoint = Flat(point - car.Translate);
				Assert.True(toPoint.Length() < 55, "distance " + toPoint.Length());
				Assert.True(Vector3.Dot(Vector3.Normalize(Flat(car.Direction)), Vector3.Normalize(toPoint)) > 0.98f, "direction " + car.Direction + " to " + toPoint);
				Assert.Equal(CarAI.CarAIState.Race, car.State);
			}
			finally
			{
				RemoveAll();
			}
		}
	}
}

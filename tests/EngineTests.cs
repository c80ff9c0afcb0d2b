/*
 * Tests that drive the engine through the shared running game. Each test builds objects, adds them
 * to the singleton GameWorld and moves them with frames or window messages sent through the
 * fixture. It then checks public state, and a few private fields read by reflection. Finally it
 * removes what it added by name, so the shared world is left without its objects. xUnit builds a
 * new instance of the class for each test, so the constructor's Reset call runs before every test.
 * The "Game" collection keeps these tests from running in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Engine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Xunit;
using ButtonState = Engine.Util.ButtonState;

namespace Tests
{
	/// <summary>
	/// The engine's public calls the game rests on, through the running game: 2D objects in the
	/// world driven by frames and window messages, resources, XmlConfig and GameWorld's loop.
	/// </summary>
	[Collection("Game")]
	public class EngineTests
	{
		readonly GameFixture game;
		/// <summary>
		/// The same world instance every test gets, so anything a test adds must be removed in its
		/// finally block.
		/// </summary>
		readonly GameWorld world = GameWorld.Instance();

		public EngineTests(GameFixture game)
		{
			this.game = game;
			game.Reset();
		}

		/// <summary>
		/// Keeps the last dT that Update passed in; it stays -1 until the world updates it, so a
		/// test can read the step GameWorld.Update used.
		/// </summary>
		class StepProbe : Object3D, IDynamic
		{
			public float Step = -1;

			public StepProbe(string name) : base(name)
			{
			}

			public void Update(double time, float dT)
			{
				Step = dT;
			}
		}

		/// <summary>
		/// Captures Matrix at the moment Render is called, which is the transform in effect while
		/// its parent drew it.
		/// </summary>
		class RenderProbe : Object3D, IRenderable
		{
			public Matrix Drawn;

			public RenderProbe(string name) : base(name)
			{
			}

			public void Render(Device device, float range, uint materialsType)
			{
				Drawn = Matrix;
			}
		}

		[Fact]
		public void PlaneShowsAndHidesThroughEachEffectRaisingItsEvents()
		{
			// The last entry ORs two flags, checking that combined effects also run through to the
			// end.
			foreach (uint effect in new uint[] { Plane2D.NormalEffect, Plane2D.AlphaEffect, Plane2D.HorizontalScrollEffect,
				Plane2D.VerticalScrollEffect, Plane2D.RotateEffect, Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect })
			{
				Plane2D plane = new Plane2D("eng_plane", "data\\gui\\aluminium.dds");
				plane.Effect = effect;
				List<string> events = new List<string>();
				plane.Activating += delegate { events.Add("activating"); };
				plane.Activated += delegate { events.Add("activated"); };
				plane.Deactivated += delegate { events.Add("deactivated"); };
				world.AddObject2D(plane);
				try
				{
					plane.Show();
					// Every effect but the normal one starts from its first frame and takes a while.
					bool normal = effect == Plane2D.NormalEffect;
					Assert.Equal(normal ? Plane2D.OnStatus : Plane2D.InStatus, plane.Status);
					// For any effect but the normal one, at least one of these holds on the first
					// frame: fully transparent, away from DstPosition, or turned more than 1. For
					// the normal effect none of them hold.
					Assert.Equal(!normal, plane.Color.A == 0 || plane.Position != plane.DstPosition || Math.Abs(plane.Angle) > 1);
					Assert.True(game.FramesUntil(() => plane.Status == Plane2D.OnStatus, 1), "effect " + effect + " did not end");
					// One more frame after OnStatus, before the final position, alpha and angle
					// are checked.
					game.Frames(1);
					Assert.True(plane.Visible && plane.ActiveInput);
					Assert.Equal(plane.DstPosition, plane.Position);
					Assert.True(plane.Color.A > 240, "alpha " + plane.Color.A);
					Assert.True(Math.Abs(plane.Angle) < 0.05f, "angle " + plane.Angle);

					plane.Hide();
					Assert.Equal(Plane2D.OutStatus, plane.Status);
					Assert.True(game.FramesUntil(() => plane.Status == Plane2D.OffStatus, 1), "effect " + effect + " did not hide");
					Assert.False(plane.Visible || plane.ActiveInput);
					// Each event fires exactly once: two on Show and one on Hide, in this order.
					Assert.Equal(new string[] { "activating", "activated", "deactivated" }, events);
				}
				finally
				{
					// Removed by name in finally, so a failed assertion does not leave the plane
					// in the shared world for later tests.
					world.RemoveObject2D("eng_plane");
					plane.Dispose();
				}
			}
		}

		[Fact]
		public void ButtonFollowsMouseMessagesAndIgnoresClicksWhileDisabled()
		{
			Button2D button = new Button2D("eng_button", "data\\gui\\BT_back.dds");
			// The button spans x 200 to 360 and y 300 to 340, so (250, 320) is inside it and (10,
			// 10) is outside.
			button.Position = new Point(200, 300); // 160 x 40
			int clicks = 0;
			button.Clicked += delegate { clicks++; };
			world.AddObject2D(button);
			try
			{
				game.Message(NativeMethods.WindowMessage.MouseMove, 250, 320);
				Assert.Equal(ButtonState.MouseOver, button.State);
				game.Message(NativeMethods.WindowMessage.LeftButtonDown, 250, 320);
				Assert.Equal(1, clicks);
				Assert.Equal(ButtonState.Pressed, button.State);
				// A press holds until the release, which restores the state from before it.
				game.Message(NativeMethods.WindowMessage.MouseMove, 10, 10);
				Assert.Equal(ButtonState.Pressed, button.State);
				game.Message(NativeMethods.WindowMessage.LeftButtonUp, 10, 10);
				Assert.Equal(ButtonState.MouseOver, button.State);
				// After the release it still reports MouseOver; only this next move, outside the
				// button, brings it back to Normal.
				game.Message(NativeMethods.WindowMessage.MouseMove, 10, 10);
				Assert.Equal(ButtonState.Normal, button.State);
				// A press outside the button neither clicks it nor presses it.
				game.Message(NativeMethods.WindowMessage.LeftButtonDown, 10, 10);
				Assert.Equal(1, clicks);

				button.State = ButtonState.Disabled;
				// A disabled button counts no click and keeps its Disabled state.
				game.Click(button);
				Assert.Equal(1, clicks);
				Assert.Equal(ButtonState.Disabled, button.State);
			}
			finally
			{
				world.RemoveObject2D("eng_button");
				button.Dispose();
			}
		}

		[Fact]
		public void GraphPointInsideFollowsScaleRotationAndParent()
		{
			Graph2D parent = new Graph2D("eng_parent", "data\\gui\\aluminium.dds"); // 64 x 64
			Graph2D child = new Graph2D("eng_child", "data\\gui\\aluminium.dds");
			try
			{
				// Drawn twice as large.
				parent.DstRect = new Rectangle(100, 100, 128, 128);
				// Drawn at 128 x 128 from (100, 100), it covers 100 to 228 on both axes, so x 230
				// misses it.
				Assert.True(parent.IsPointInside(220, 220));
				Assert.False(parent.IsPointInside(230, 150));
				// A quarter turn about its top left corner puts it left of that corner.
				parent.Angle = (float)(Math.PI / 2);
				// Turned about (100, 100), the area now spans x -28 to 100 and y 100 to 228.
				Assert.True(parent.IsPointInside(50, 150));
				Assert.False(parent.IsPointInside(150, 150));

				// A child sits at its position in the parent, which does not scale it, and
				// follows the parent when it moves.
				parent.Angle = 0;
				parent.AddChild(child);
				child.Position = new Point(10, 20);
				// The child's top left corner is (100 + 10, 100 + 20) = (110, 120), and at 64 x 64
				// it covers up to (174, 184). (40, 50) lies where the child would be if it were
				// not offset by its parent.
				Assert.True(child.IsPointInside(170, 180));
				Assert.False(child.IsPointInside(180, 190));
				Assert.False(child.IsPointInside(40, 50));
				parent.Position = new Point(300, 100);
				// With the parent at (300, 100), the child covers x 310 to 374.
				Assert.True(child.IsPointInside(370, 180));
				Assert.False(child.IsPointInside(170, 180));
			}
			finally
			{
				parent.Dispose();
			}
		}

		[Fact]
		public void XmlConfigFallsBackOnMissingOrMalformedNodesAndSavesWhatItHas()
		{
			string path = Path.GetTempFileName(), other = Path.GetTempFileName();
			// Contains a valid int, a non-numeric int, an int above Int32.MaxValue, a decimal, a
			// string and three repeated p nodes.
			File.WriteAllText(path, "<root><i>42</i><bad>4x</bad><big>3000000000</big><f>1.5</f><s>text</s><p/><p/><p/></root>");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// A culture with a decimal comma: the files keep a dot.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				XmlConfig config = new XmlConfig(path);
				Assert.Equal(42, config.GetInt("/root/i", 7));
				// With no default given, a missing or malformed node yields 0.
				Assert.Equal(0, config.GetInt("/root/none"));
				Assert.Equal(0, config.GetInt("/root/bad"));
				Assert.Equal(7, config.GetInt("/root/none", 7));
				Assert.Equal(7, config.GetInt("/root/bad", 7));
				// A value that overflows int falls back to the default, as a malformed one does.
				Assert.Equal(7, config.GetInt("/root/big", 7));
				Assert.Equal(1.5f, config.GetFloat("/root/f"));
				Assert.Equal(0f, config.GetFloat("/root/none"));
				Assert.Equal(0f, config.GetFloat("/root/bad"));
				Assert.Equal(2.5f, config.GetFloat("/root/none", 2.5f));
				Assert.Equal(2.5f, config.GetFloat("/root/bad", 2.5f));
				Assert.Equal("text", config.GetString("/root/s", "d"));
				Assert.Equal("d", config.GetString("/root/none", "d"));
				Assert.Equal(3, config.GetNumNodes("/root/p"));
				Assert.Equal(0, config.GetNumNodes("/root/none"));

				// Setting a path that does not exist adds no node; the reload below checks this.
				config.SetInt("/root/none", 1);
				config.SetFloat("/root/nofloat", 1f);
				config.SetString("/root/nostring", "x");
				config.SetInt("/root/i", 43);
				config.SetFloat("/root/f", 2.25f);
				config.SetString("/root/s", "new");
				// Saving elsewhere does not change the file Save() writes.
				config.Save(other);
				config.SetInt("/root/i", 44);
				// Save() writes to the path given to the constructor, with 44. The other file
				// keeps 43.
				config.Save();

				XmlConfig saved = new XmlConfig(path);
				Assert.Equal(44, saved.GetInt("/root/i"));
				Assert.Equal(2.25f, saved.GetFloat("/root/f"));
				// The raw text shows a dot decimal, even with the German culture set.
				Assert.Contains("<f>2.25</f>", File.ReadAllText(path));
				Assert.Equal("new", saved.GetString("/root/s"));
				Assert.False(saved.NodeExist("/root/none") || saved.NodeExist("/root/nofloat") || saved.NodeExist("/root/nostring"));
				Assert.Equal(43, new XmlConfig(other).GetInt("/root/i"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
				File.Delete(path);
				File.Delete(other);
			}
		}

		[Fact]
		public void ResourcesAreSharedByCountReloadedOnResetAndFreedAtZero()
		{
			ResourceCenter resources = ResourceCenter.Instance();
			// Copies no other object holds, so the counts are this test's alone.
			string dir = Path.Combine(Path.GetTempPath(), "eng_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string textureFile = Path.Combine(dir, "shared.dds"), meshFile = Path.Combine(dir, "shared.x");
			// Copied under a fresh directory, so no other object already holds these paths.
			File.Copy("data/gui/aluminium.dds", textureFile);
			File.Copy("data/Cars/Car1/wheel.x", meshFile);
			Device device = world.Device;
			int sizeChanges = 0;
			EventHandler sizeChanged = delegate { sizeChanges++; };
			resources.ScreenSizeChanged += sizeChanged;
			try
			{
				// A missing texture yields null, but a missing mesh throws; the two calls fail in
				// different ways.
				Assert.Null(resources.CreateTextureFromFile(Path.Combine(dir, "missing.dds")));
				Assert.Throws<FileNotFoundException>(() => resources.CreateMeshFromFile(Path.Combine(dir, "missing.x")));
				TextureID texture = resources.CreateTextureFromFile(textureFile);
				// The same path returns the same TextureID and raises its count to 2.
				Assert.Same(texture, resources.CreateTextureFromFile(textureFile));
				Assert.Equal(2, texture.Count);

				// A lost device frees the texture; the reset loads it again and takes the new size.
				world.OnLostDevice();
				Assert.True(((Texture)resources.GetTexture(texture)).Disposed);
				world.OnResetDevice(device, new SurfaceDescription { Width = 800, Height = 600 });
				Assert.Equal(new Size(800, 600), resources.ScreenSize);
				// The reset raises ScreenSizeChanged once.
				Assert.Equal(1, sizeChanges);
				Texture loaded = (Texture)resources.GetTexture(texture);
				Assert.False(loaded.Disposed);

				// The first dispose drops the count from 2 to 1 and keeps the texture. The second
				// reaches zero, frees the texture, and makes GetTexture return null.
				resources.DisposeTexture(texture);
				Assert.Same(loaded, resources.GetTexture(texture));
				resources.DisposeTexture(texture);
				Assert.Null(resources.GetTexture(texture));
				Assert.True(loaded.Disposed);

				MeshID mesh = resources.CreateMeshFromFile(meshFile);
				Assert.Same(mesh, resources.CreateMeshFromFile(meshFile));
				Assert.Equal(2, mesh.Count);
				resources.DisposeMesh(mesh);
				Assert.NotNull(resources.GetMesh(mesh));
				resources.DisposeMesh(mesh);
				// Once the count has reached zero, loading the file again builds a new MeshID that
				// starts at a count of 1.
				MeshID again = resources.CreateMeshFromFile(meshFile);
				Assert.NotSame(mesh, again);
				Assert.Equal(1, again.Count);
				resources.DisposeMesh(again);
			}
			finally
			{
				resources.ScreenSizeChanged -= sizeChanged;
				// Resets at 1024 x 768, so later tests see that screen size instead of 800 x 600.
				world.OnResetDevice(device, new SurfaceDescription { Width = 1024, Height = 768 });
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void ASoundThatFailedToLoadStaysSilentAndAnAbsolutePositionTurnsOn3D()
		{
			Object3D quiet = new Object3D("eng_quiet");
			// A sound whose file is missing must not throw when created, assigned or disposed
			// along with its object.
			quiet.Sound = new SoundEffect("data\\sound\\missing.wav");
			quiet.Dispose();

			SoundEffect crash = new SoundEffect("data\\Cars\\Car1\\crash.wav");
			crash.Mode = SoundEffect.AbsolutePosition;
			crash.Position = new Vector3(1, 2, 3);
			crash.Play();
			// Reads the private soundBuffer3D field by name, so renaming that field breaks this
			// test.
			Microsoft.DirectX.DirectSound.Buffer3D buffer = (Microsoft.DirectX.DirectSound.Buffer3D)typeof(SoundEffect)
				.GetField("soundBuffer3D", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(crash);
			// Playing in AbsolutePosition mode puts the 3D buffer in Normal mode at the given
			// position.
			Assert.Equal(Microsoft.DirectX.DirectSound.Mode3D.Normal, buffer.Mode);
			Assert.Equal(new Vector3(1, 2, 3), buffer.Position);
			crash.Dispose();
		}

		[Fact]
		public void UpdateCapsTheStepSkipsObjectsInPauseAndRampsTheVolume()
		{
			StepProbe probe = new StepProbe("eng_probe");
			float volume = SoundEffect.GlobalVolume, destVolume = world.SoundEffectsDestVolume;
			world.AddRootObject(probe);
			try
			{
				// A 0.5 s step reaches the objects capped at 0.04 s.
				world.Update(game.Time, 0.5f);
				Assert.Equal(0.04f, probe.Step);
				world.Update(game.Time, 0.02f);
				Assert.Equal(0.02f, probe.Step);
				world.IsPause = true;
				// While paused, the probe is not updated, so it keeps the earlier 0.02.
				world.Update(game.Time, 0.03f);
				Assert.Equal(0.02f, probe.Step);
				world.IsPause = false;

				SoundEffect.GlobalVolume = 0.5f;
				world.SoundEffectsDestVolume = 1;
				// The volume moves 0.03 toward its target in each 0.04 s update: 0.5 rises to
				// 0.53, and two updates toward 0 bring it to 0.47.
				world.Update(game.Time, 0.04f);
				Assert.Equal(0.53f, SoundEffect.GlobalVolume, 4);
				world.SoundEffectsDestVolume = 0;
				world.Update(game.Time, 0.04f);
				world.Update(game.Time, 0.04f);
				Assert.Equal(0.47f, SoundEffect.GlobalVolume, 4);
			}
			finally
			{
				// The pause flag and both volumes are static or shared, so they are restored
				// whatever the outcome.
				world.IsPause = false;
				SoundEffect.GlobalVolume = volume;
				world.SoundEffectsDestVolume = destVolume;
				world.RemoveRootObject("eng_probe");
			}
		}

		[Fact]
		public void AGroupWithoutAMeshDrawsItsChildWhereItMovedAndTheCameraSeesFromItsPlace()
		{
			Model group = new Model("eng_group");
			RenderProbe child = new RenderProbe("eng_group_child");
			group.AddChild(child);
			group.Translate = new Vector3(5, 0, 0);
			// The group has no mesh of its own, yet it still renders its child with the group's
			// translation applied.
			group.Render(world.Device, 0, uint.MaxValue);
			Assert.Equal(Matrix.Translation(5, 0, 0), child.Drawn);

			Camera camera = new Camera("eng_camera");
			camera.Rotation = Matrix.RotationY(0.5f);
			camera.Translate = new Vector3(1, 2, 3);
			// A point one unit ahead of the camera is seen straight ahead.
			Vector3 ahead = Vector3.TransformCoordinate(new Vector3(0, 0, 1), camera.Matrix);
			// The camera's view matrix must undo its own placement, mapping the point it sees
			// ahead back to (0, 0, 1).
			Vector3 seen = Vector3.TransformCoordinate(ahead, camera.GetViewMatrix(0, 0));
			Assert.True((seen - new Vector3(0, 0, 1)).Length() < 1e-4f, "seen at " + seen);
		}

		[Fact]
		public void FindObjectFindsARootObjectOrAChildOfOne()
		{
			Object3D root = new Object3D("eng_root");
			Object3D child = new Object3D("eng_root_child");
			root.AddChild(child);
			world.AddRootObject(root);
			try
			{
				Assert.Same(root, world.FindObject("eng_root"));
				// FindObject also searches the children of root objects, not only the roots.
				Assert.Same(child, world.FindObject("eng_root_child"));
				Assert.Null(world.FindObject("eng_nothing"));
			}
			finally
			{
				world.RemoveRootObject("eng_root");
			}
			// Removing the root takes its child out of the search as well.
			Assert.Null(world.FindObject("eng_root_child"));
		}

		[Fact]
		public void ParticleEmiterEmitsOnUpdateAndItsParticlesExpire()
		{
			ParticleEmiter emiter = new ParticleEmiter("eng_particles", "data\\Cars\\Car1\\smoke.dds");
			emiter.Productivity = 100;
			emiter.LifeTime = 0.3f;
			// With an unlimited Amount, only Productivity and LifeTime limit how many particles
			// are alive.
			emiter.Amount = int.MaxValue;
			// The private count field holds the number of live particles, read here by reflection.
			FieldInfo count = typeof(ParticleEmiter).GetField("count", BindingFlags.NonPublic | BindingFlags.Instance);
			world.AddRootObject(emiter);
			try
			{
				game.Frames(1);
				int first = (int)count.GetValue(emiter);
				Assert.InRange(first, 1, 5);
				// 100 a second living 0.3 s: about 30 alive at a time, however long it runs.
				game.Frames(50);
				Assert.InRange((int)count.GetValue(emiter), 20, 40);
				emiter.Productivity = 0;
				game.Frames(10);
				// With emission stopped, ten frames must be enough for every particle to expire.
				Assert.Equal(0, (int)count.GetValue(emiter));

				// Particles living past LifeTime, from the margin, keep a high alpha, not a wrapped one.
				emiter.AnimatedAlpha = true;
				// Alpha starts at 250.
				emiter.Color = Color.FromArgb(250, 255, 255, 255).ToArgb();
				emiter.LifeTime = 3f;
				emiter.LifeTimeMargin = 3f;
				emiter.Productivity = 100;
				game.Frames(3);
				// Render fills the private verticies array. The top byte of each vertex's ARGB
				// color is its alpha, which must stay above 200 for every live particle.
				emiter.Render(world.Device, 0, uint.MaxValue);
				CustomVertex.PositionColored[] drawn = (CustomVertex.PositionColored[])typeof(ParticleEmiter)
					.GetField("verticies", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(emiter);
				for (int i = 0; i < (int)count.GetValue(emiter); i++)
					Assert.True((uint)drawn[i].Color >> 24 > 200, "alpha " + ((uint)drawn[i].Color >> 24));
			}
			finally
			{
				world.RemoveRootObject("eng_particles");
				emiter.Dispose();
			}
		}
	}
}

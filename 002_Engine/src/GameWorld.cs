/*
 * Holds the whole scene as one lazily created singleton: named 3D and 2D objects, the ODE world
 * and collision space, the keyboard, the sound listener, and the current logic and camera. Init
 * must run before Update, rendering or car input, because it creates the keyboard, physics world
 * and contact group. Each Update clamps dT, fades the global volume, polls input, runs the logic
 * and every dynamic object, then steps physics three times. Collisions reach NearCallback, which
 * notifies both objects, plays sounds and builds temporary contact joints. Device, input and
 * camera calls are passed on to the logic and the stored objects.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Engine {
	/// <summary>
	/// This class represents game world in its whole. Implemented as singelton with single instance.
	/// </summary>
	public class GameWorld : IDynamic, IDeviceDepended, IInputable, ICamera {
		const float minimalVelColisionSound = 20f; // collision sound is playing only when squared difference between two objects velocity is greater than this
		const float minimalAngleColisionSound = 0.5f; // collision sound is playing only when the cross product of movement direction and contact normal is smaller than this
		const float minimalVelSlideSound = 0.5f; // no sound is playing, when squared difference between two objects velocity is not greater than this
		const float optimalVelSlideSound = 20f / 800f; // scale from squared velocity difference to sound volume
		const float minSimulationTime = 0.04f; // longest time step of one update, so physic simulation is performed at least 25 times per second
	
		//variable holding device as current device, using with rendering and resource drawing
		Device device = null;
		/// <summary>
		/// Created in Init. NearCallback adds contact joints to this group, and Update clears it
		/// after every physics sub-step.
		/// </summary>
		ODE.World world = null;
		ODE.Space space = null;
		ODE.Joints.JointGroup contactJoints = null;
		/// <summary>
		/// Both tables are keyed by object name, so adding a duplicate name throws, and a lookup of
		/// an absent name gives null.
		/// </summary>
		Hashtable objects = new Hashtable(16);
		Hashtable objects2D = new Hashtable(16);
		bool isPause = false;
		public Device Device {
			get { return device; }
		}
		/// <summary>
		/// This is the target for the global volume; Update moves the actual volume toward it by
		/// 0.03 per frame instead of jumping.
		/// </summary>
		float soundEffectsDestVolume = 1;
		public float SoundEffectsDestVolume {
			get { return soundEffectsDestVolume; }
			set { soundEffectsDestVolume = value; }
		}
		public float SoundEffectsVolume {
			get { return SoundEffect.GlobalVolume; }
			set { SoundEffect.GlobalVolume = value; }
		}
		bool activeInput = true;
		Microsoft.DirectX.DirectInput.Device keyboard = null;
		SoundListener ears = null;
		public SoundListener Ears {
			get { return ears; }
		}
		public Microsoft.DirectX.DirectInput.Device Keyboard {
			get { return keyboard; }
		}
		public ODE.World OdeWorld {
			get { return world; }
		}
		public ODE.Space OdeSpace {
			get { return space; }
		}
		Logic currentLogic = null;
		public Logic CurrentLogic {
			get { return currentLogic; }
			set { currentLogic = value; }
		}
		public bool IsPause {
			get { return isPause; }
			// Pausing detaches the sound listener. Resuming reattaches it to the root object named
			// "car", but only if one exists.
			set {
				isPause = value;
				if(isPause) {
					Instance().Ears.Listener = null;
				} else if(Instance().GetRootObject("car") != null) {
					Instance().Ears.Listener = Instance().GetRootObject("car");
				}
			}
		}
		ICamera currentCamera = null;
		public ICamera CurrentCamera {
			get { return currentCamera; }
			set { currentCamera = value; }
		}
		public Vector3 Gravity {
			get { return world.Gravity; }
			set { world.Gravity = value; }
		}

		GameWorld() {
		}
		
		public void Init(IntPtr hwnd) {
			keyboard = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Keyboard);
			keyboard.SetCooperativeLevel(hwnd, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Background | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
			keyboard.Acquire();
			world = new ODE.World();
			space = new ODE.Space();
			// AutoDisable lets resting bodies sleep, which is why car code re-enables its bodies
			// before driving.
			world.AutoDisable = true;
			world.ERP = 0.87f;
			world.Gravity = new Vector3(0, -15, 0);
			// Collide calls NearCallback for each pair of touching geoms it finds in the space.
			space.Collider = new ODE.CollisionDelegate(NearCallback);
			contactJoints = new ODE.Joints.JointGroup();
			currentLogic = null;
			ears = new SoundListener(hwnd);
		}
		
		void NearCallback(ODE.Joints.ContactInfo[] contacts, ODE.Geoms.Geom geomA, ODE.Geoms.Geom geomB) {
			// Bodies joined by a joint other than a contact, such as a wheel and its chassis, are
			// skipped, so they never collide with each other.
			if((geomA.RigidBody != null) && (geomB.RigidBody != null) && geomA.RigidBody.ConnectedTo(geomB.RigidBody, ODE.Joints.JointType.Contact))
				return;
			if((geomA.RigidBody == null) && (geomB.RigidBody == null)) return; // NO RIGID BODY INVOLVED!
			
			ICollidable collidableA = geomA.UserData as ICollidable;
			ICollidable collidableB = geomB.UserData as ICollidable;
			
			// Both objects are told about the touch before the CollideBits test, so they are
			// notified even when no physical response follows.
			collidableA.ContactedCallback(collidableB as Object3D);
			collidableB.ContactedCallback(collidableA as Object3D);
			
			if((collidableA.CollideBits & collidableB.CollideBits) == 0) // this two objects would not colide
				return;
			
			if(collidableA.SlideSound != null || collidableB.SlideSound != null || collidableA.CollisionSound != null || collidableB.CollisionSound != null) {
				// Only horizontal relative velocity counts toward the sounds.
				Vector3 velocityCombine = collidableA.OdeBody.Velocity - collidableB.OdeBody.Velocity;
				velocityCombine.Y = 0;
				float velocityCombineLenSQ = velocityCombine.LengthSq();
				// The squared cross product is the squared sine of the angle between travel and
				// contact normal. Below 0.5, within 45° of head-on, a fast hit plays the collision
				// sound; anything else moving plays the slide sound. Volume is the squared speed
				// divided by 40, so 40 gives 1.
				float angleDiff = Vector3.Cross(Vector3.Normalize(velocityCombine), contacts[0].ContactDetails.Normal).LengthSq();
				if(velocityCombineLenSQ > minimalVelSlideSound) {
					if(angleDiff < minimalAngleColisionSound && velocityCombineLenSQ > minimalVelColisionSound) {
						if(collidableA.CollisionSound != null) {
							collidableA.CollisionSound.Position = contacts[0].ContactDetails.Position;
							collidableA.CollisionSound.Volume = velocityCombineLenSQ * optimalVelSlideSound;
							collidableA.CollisionSound.Play();
						}
						if(collidableB.CollisionSound != null) {
							collidableB.CollisionSound.Position = contacts[0].ContactDetails.Position;
							collidableB.CollisionSound.Volume = velocityCombineLenSQ * optimalVelSlideSound;
							collidableB.CollisionSound.Play();
						}
					} else {
						if(collidableA.SlideSound != null) {
							collidableA.SlideSound.Position = contacts[0].ContactDetails.Position;
							collidableA.SlideSound.Volume = velocityCombineLenSQ * optimalVelSlideSound;
							collidableA.SlideSound.Play();
						}
						if(collidableB.SlideSound != null) {
							collidableB.SlideSound.Position = contacts[0].ContactDetails.Position;
							collidableB.SlideSound.Volume = velocityCombineLenSQ * optimalVelSlideSound;
							collidableB.SlideSound.Play();
						}
					}
				}
			}
			// Each contact point becomes a contact joint. Friction is the sum of both objects' Mu,
			// and a Bounce of exactly 0.011f on either side adds the soft-ERP mode.
			for(int i = 0;i < contacts.Length;i++) {
				ODE.Joints.ContactMode surfaceMode = ODE.Joints.ContactMode.Approx1 |
							ODE.Joints.ContactMode.Bounce;
				ODE.Joints.ContactMode surfaceModeNoBounce = surfaceMode | ODE.Joints.ContactMode.SoftERP;
				if(collidableA.Bounce == 0.011f || collidableB.Bounce == 0.011f) {
					contacts[i].SurfaceParams.Mode = surfaceModeNoBounce;
				} else{
					contacts[i].SurfaceParams.Mode = surfaceMode;
				}
				contacts[i].SurfaceParams.Bounce = 0;
				contacts[i].SurfaceParams.BounceVel = 0.01f;
				contacts[i].SurfaceParams.Mu = collidableA.Mu + collidableB.Mu;
				contacts[i].SurfaceParams.SoftERP = 0.2f;
				ODE.Joints.Contact contact = new ODE.Joints.Contact(world, contacts[i], contactJoints);
				contact.Attach(geomA.RigidBody, geomB.RigidBody);
			}
		}
		
		/// <summary>
		/// Physical objects also join the collision space; RemoveRootObject takes them out again
		/// before dropping the entry.
		/// </summary>
		public void AddRootObject(Object3D obj) {
			objects.Add(obj.Name, obj);
			if(obj is IPhysical) {
				(obj as IPhysical).AddToOdeSpace();
			}
		}
		
		public void RemoveRootObject(string name) {
			if(objects[name] is IPhysical) {
				(objects[name] as IPhysical).RemoveFromOdeSpace();
			}
			objects.Remove(name);
		}
		
		public Object3D GetRootObject(string name) {
			try {
				// An absent name gives null from the Hashtable. A value that is not an Object3D,
				// or a null name, reaches the catch and also returns null.
				return (Object3D)objects[name];
			} catch {
				return null;
			}
		}
		
		/// <summary>
		/// Returns true when the object, or any of its ancestors, is a root object by name.
		/// </summary>
		public bool ContainsObject(Object3D obj) {
			if(Instance().GetRootObject(obj.Name) != null) return true;
			for(Object3D curr = obj;curr.Parent != null;curr = curr.Parent) {
				if(Instance().GetRootObject(curr.Parent.Name) != null) return true;
			}
			return false;
		}
		
		public Object3D FindObject(string name) {
			// A root object of that name first, else a child of that name of a root object.
			if(GetRootObject(name) != null) return GetRootObject(name);
			foreach(Object3D rootObj in objects.Values) {
				if(rootObj.GetChild(name) != null) return rootObj.GetChild(name);
			}
			return null;
		}
		
		public void Render(uint materialsType) {
			foreach(Object3D rootObj in objects.Values) {
				IRenderable ren = rootObj as IRenderable;
				if(ren != null) {
					// In pass 2, objects whose names contain "dachy" or "car" are skipped;
					// RenderDachy draws exactly those, in any pass.
					if(!(rootObj.Name.IndexOf("dachy") >= 0 && materialsType == 2))
						if(!(rootObj.Name.IndexOf("car") >= 0 && materialsType == 2))
							ren.Render(device, 0.0f, materialsType);
				}
			}
		}
		
		public void RenderDachy(uint materialsType) {
			foreach(Object3D rootObj in objects.Values) {
				IRenderable ren = rootObj as IRenderable;
				if(ren != null) {
					if(rootObj.Name.IndexOf("dachy") != -1 || rootObj.Name.IndexOf("car") != -1)
						ren.Render(device, 0.0f, materialsType);
				}
			}
		}
		
		public void AddObject2D(Object2D obj) {
			objects2D.Add(obj.Name, obj);
		}
		
		public void RemoveObject2D(string name) {
			objects2D.Remove(name);
		}
		
		public Object2D GetObject2D(string name) {
			try {
				return (Object2D)objects2D[name];
			} catch {
				return null;
			}
		}
		
		public bool ContainsObject2D(Object2D obj) {
			if(Instance().GetObject2D(obj.Name) != null) return true;
			return false;
		}
		
		public void Render2D(uint materialsType) {
			ResourceCenter.Instance().Sprite.Begin(SpriteFlags.None);
			// "_menu_tlo" is drawn first so every other 2D object lands on top of it. All drawing
			// stays inside the sprite Begin/End pair.
			if(GetObject2D("_menu_tlo") != null) {
				GetObject2D("_menu_tlo").Render(device, 0.0f, materialsType);
			}
			foreach(Object2D rootObj in objects2D.Values) {
				IRenderable ren = rootObj as IRenderable;
				if(ren != null) {
					if(rootObj.Name != "_menu_tlo")
						ren.Render(device, 0.0f, materialsType);
				}
			}
			ResourceCenter.Instance().Sprite.End();
		}
		
		public void Update(double time, float dT) {
			// Long frames are cut to 0.04 s, so after a stall the game slows down instead of
			// taking one large physics step.
			if(dT > minSimulationTime) {
				dT = minSimulationTime;
			}
			if(SoundEffect.GlobalVolume < SoundEffectsDestVolume) {
				SoundEffect.GlobalVolume += 0.03f;
			}
			if(SoundEffect.GlobalVolume > SoundEffectsDestVolume) {
				SoundEffect.GlobalVolume -= 0.03f;
			}
			if(ears != null) {
				ears.Update();
			}
			
			// Input runs even while paused, so a pause can be lifted. Logic and 3D objects stop
			// while paused, but 2D objects keep updating.
			Input(time, dT);
			if(isPause == false && currentLogic != null) {
				currentLogic.Update(time, dT);
			}
			
			if(isPause == false) {
				foreach(Object3D rootObj in objects.Values) {
					IDynamic dyn = rootObj as IDynamic;
					if(dyn != null) {
						dyn.Update(time, dT);
					}
				}
			}
			
			// An exception from any 2D object's update is caught here, so the physics step below
			// still runs.
			try {
				foreach(Object2D rootObj in objects2D.Values) {
					IDynamic dyn = rootObj as IDynamic;
					if(dyn != null) {
						dyn.Update(time, dT);
					}
				}
			} catch {}
			
			if(isPause == false) {
				// Physics runs as three sub-steps of a third of dT each, up to about 0.0133 s
				// each. Contacts are found fresh before each step and cleared after it, so no
				// contact joint outlives the step it was made for.
				space.Collide();
				world.TimeStep(dT * 0.333f);
				contactJoints.Clear();
				
				space.Collide();
				world.TimeStep(dT * 0.333f);
				contactJoints.Clear();
				
				space.Collide();
				world.TimeStep(dT * 0.333f);
				contactJoints.Clear();
			}
		}
		
		/// <summary>
		/// On every device event the device is stored where given, and ResourceCenter is notified
		/// before the root objects.
		/// </summary>
		public void OnCreateDevice(Device device, SurfaceDescription backBufferDescription) {
			this.device = device;
			
			ResourceCenter.Instance().OnCreateDevice(device, backBufferDescription);
			foreach(Object3D rootObj in objects.Values) {
				IDeviceDepended ren = rootObj as IDeviceDepended;
				if(ren != null) {
					ren.OnCreateDevice(device, backBufferDescription);
				}
			}
		}
		
		public void OnResetDevice(Device device, SurfaceDescription backBufferDescription) {
			this.device = device;
			
			ResourceCenter.Instance().OnResetDevice(device, backBufferDescription);
			foreach(Object3D rootObj in objects.Values) {
				IDeviceDepended ren = rootObj as IDeviceDepended;
				if(ren != null) {
					ren.OnResetDevice(device, backBufferDescription);
				}
			}
		}
		
		public void OnLostDevice() {
			ResourceCenter.Instance().OnLostDevice();
			foreach(Object3D rootObj in objects.Values) {
				IDeviceDepended ren = rootObj as IDeviceDepended;
				if(ren != null) {
					ren.OnLostDevice();
				}
			}
		}
		
		public void OnDestroyDevice() {
			ResourceCenter.Instance().OnDestroyDevice();
			foreach(Object3D rootObj in objects.Values) {
				IDeviceDepended ren = rootObj as IDeviceDepended;
				if(ren != null) {
					ren.OnDestroyDevice();
				}
			}
		}
		
		public bool ActiveInput {
			get { return activeInput; }
			set { activeInput = value; }
		}
		
		public void Input(double time, float dT) {
			if(dT > minSimulationTime) {
				dT = minSimulationTime;
			}
			
			// Input goes to the logic first, then to the 3D and 2D objects whose ActiveInput is
			// true.
			if(currentLogic != null && currentLogic.ActiveInput == true) {
				currentLogic.Input(time, dT);
			}
			foreach(Object3D rootObj in objects.Values) {
				IInputable input = rootObj as IInputable;
				if(input != null && input.ActiveInput == true) {
					input.Input(time, dT);
				}
			}
			foreach(Object2D rootObj in objects2D.Values) {
				IInputable input = rootObj as IInputable;
				if(input != null && input.ActiveInput == true) {
					input.Input(time, dT);
				}
			}
		}
		
		public void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp) {
			if(currentLogic != null && currentLogic.ActiveInput == true) {
				currentLogic.OnKeyEvent(key, isKeyDown, isKeyUp);
			}
			foreach(Object3D rootObj in objects.Values) {
				IInputable input = rootObj as IInputable;
				if(input != null && input.ActiveInput == true) {
					input.OnKeyEvent(key, isKeyDown, isKeyUp);
				}
			}
			foreach(Object2D rootObj in objects2D.Values) {
				IInputable input = rootObj as IInputable;
				if(input != null && input.ActiveInput == true) {
					input.OnKeyEvent(key, isKeyDown, isKeyUp);
				}
			}
		}
		
		public IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing) {
			if(currentLogic != null && currentLogic.ActiveInput == true) {
				currentLogic.OnMsgProc(hWnd, msg, wParam, lParam, ref noFurtherProcessing);
			}
			foreach(Object3D rootObj in objects.Values) {
				// Once a handler, the logic's included, sets noFurtherProcessing, no later object
				// receives the message.
				if(noFurtherProcessing) {
					break;
				}
				IInputable input = rootObj as IInputable;
				if(input != null && input.ActiveInput == true) {
					input.OnMsgProc(hWnd, msg, wParam, lParam, ref noFurtherProcessing);
				}
			}
			foreach(Object2D rootObj in objects2D.Values) {
				if(noFurtherProcessing) {
					break;
				}
				IInputable input = rootObj as IInputable;
				if(input != null && input.ActiveInput == true) {
					input.OnMsgProc(hWnd, msg, wParam, lParam, ref noFurtherProcessing);
				}
			}
			// Always returns zero; a stop request is reported only through noFurtherProcessing.
			return IntPtr.Zero;
		}
		
		public Matrix GetViewMatrix(double time, float dT) {
			if(dT > minSimulationTime) {
				dT = minSimulationTime;
			}
			if(currentCamera != null) {
				return currentCamera.GetViewMatrix(time, dT);
			}
			// With no camera set, the identity matrix is used.
			return Matrix.Identity;
		}
		
		public Matrix GetProjMatrix(double time, float dT) {
			if(dT > minSimulationTime) {
				dT = minSimulationTime;
			}
			if(currentCamera != null) {
				return currentCamera.GetProjMatrix(time, dT);
			}
			return Matrix.Identity;
		}
		
		static GameWorld localObject = null;
		/// <summary>
		/// Created on the first call; the constructor is private, so this is the only way to reach
		/// the world.
		/// </summary>
		public static GameWorld Instance() {
			if(localObject == null) {
				localObject = new GameWorld();
			}
			
			return localObject;
		}
	}
}

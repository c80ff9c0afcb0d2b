/*
 * Builds and drives a four-wheeled car on the ODE physics engine and also acts as its chase
 * camera. Create reads every figure from an XML spec and makes the chassis, mass blocks, wheels,
 * driver and particle emitters. It then calls BuildPhysic, which makes the rigid bodies and
 * joints, and BuildMesh for the visuals. StayOnGround calls BuildPhysic again to place the car at
 * its start. Each frame Update steers the front wheels toward the target angle and sets engine
 * sound, exhaust smoke, tyre marks and skid sound from the chassis speed and the back wheel spin.
 * GetViewMatrix and GetProjMatrix read velocityRelative, which only Update sets, so Update should
 * run before them in each frame.
 */
using ODE.Geoms;
using ODE.Joints;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System;
using System.Drawing;

namespace Engine
{
	public class Car : Object3D, IRenderable, IDynamic, IPhysical, ICamera, IDeviceDepended
	{
		#region Constants

		/// <summary>
		/// Threshold on slideValue. Above it, Update turns on tyre-mark emission and the skid
		/// sound, and below it both stop.
		/// </summary>
		private const float slideMinLimit = 3.5f;

		#endregion

		#region Properties

		/// <summary>
		/// Compared against "C" in GetViewMatrix, where that value limits the camera's Z position.
		/// </summary>
		public string Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
			}
		}

		/// <summary>
		/// Returns the chassis body centre once the chassis exists, because the car's own transform
		/// does not follow the simulated bodies.
		/// </summary>
		public override Vector3 Translate
		{
			get
			{
				if (chassis != null)
				{
					return chassis.Translate;
				}
				else
				{
					return base.Translate;
				}
			}
			// Rebuilds every body and joint at the given point. The point is taken as the chassis
			// bottom, so the chassis centre ends up half its height higher.
			set
			{
				BuildPhysic(value, Rotation);
				HasMoved = true;
			}
		}
		
		public override Matrix Rotation
		{
			get
			{	
				if (chassis != null)
				{
					return chassis.Rotation;
				}
				else
				{
					return base.Rotation;
				}
			}
			set
			{
				// Translate is the chassis centre, and BuildPhysic takes its bottom.
				BuildPhysic(Translate - new Vector3(0, conf.GetFloat("/car/chassis/height") * 0.5f, 0), value);
				HasMoved = true;
			}
		}
		
		/// <summary>
		/// Linear velocity of the chassis body alone. Before the body exists it is zero, so
		/// Update's speed figures start at zero.
		/// </summary>
		public Vector3 Velocity
		{
			get
			{
				if (chassis != null && chassis.OdeBody != null)
				{
					return chassis.OdeBody.Velocity;
				}
				else
				{
					return Vector3.Empty;
				}
			}
		}

		/// <summary>
		/// Reads only the back-right axle's axis-2 velocity. The setter drives both back axles to
		/// the same value.
		/// </summary>
		public float WheelVelocity
		{
			get
			{
				return backRightAxel.Velocity2;
			}
			// Clamps the request to the range -maxWheelBackSpeed to maxWheelSpeed. It then runs
			// the axis-2 (wheel spin) motor of both back axles at that speed, limited to the
			// configured engine power.
			set
			{
				if (value > maxWheelSpeed)
				{
					value = maxWheelSpeed;
				}
				if (value < -maxWheelBackSpeed)
				{
					value = -maxWheelBackSpeed;
				}

				backRightAxel.Velocity2 = value;
				backLeftAxel.Velocity2 = value;

				backRightAxel.MaxForce2 = power;
				backLeftAxel.MaxForce2 = power;
			}
		}

		/// <summary>
		/// Keeps the target steering angle in radians. The value is wrapped once by 2π into the
		/// range -π to π and then clamped to ±angleMax. For example, 4 becomes 4 − 6.283 = −2.283,
		/// which is then clamped to −angleMax.
		/// </summary>
		public float WheelDestinationAngle
		{
			get
			{
				return angleDestination;
			}
			set
			{
				angleDestination = value;

				if (angleDestination > Math.PI)
				{
					angleDestination -= (float)(2 * Math.PI);
				}

				if (angleDestination < -Math.PI)
				{
					angleDestination += (float)(2 * Math.PI);
				}

				if (angleDestination > angleMax)
				{
					angleDestination = angleMax;
				}
				else if (angleDestination < -angleMax)
				{
					angleDestination = -angleMax;
				}
			}
		}

		public float WheelCurrentAngle
		{
			get
			{
				return angleCurrent;
			}
		}
		
		/// <summary>
		/// Car forward axis (local +Z) in world space. It is refreshed only in Update.
		/// </summary>
		public Vector3 Direction
		{
			get
			{
				return carDir;
			}
		}


		#endregion

		#region Fields

		/// <summary>
		/// Main body. The wheels, mass blocks and driver are its children, and every joint attaches
		/// to its ODE body.
		/// </summary>
		protected PhysicalModel chassis;
		/// <summary>
		/// Extra boxes welded to the chassis by Fixed joints. There is one per massblock node in
		/// the spec, so their count can be zero.
		/// </summary>
		protected PhysicalModel[] massBlocks;
		protected PhysicalModel frontLeftWheel;
		protected PhysicalModel frontRightWheel;
		protected PhysicalModel backLeftWheel;
		protected PhysicalModel backRightWheel;

		// driver model
		protected Model driver;
		/// <summary>
		/// Eleven driver poses. Update picks one by steering angle, and index 5 is the
		/// straight-ahead pose.
		/// </summary>
		protected MeshID[] driverMeshes;

		// joints
		protected Hinge2 frontLeftAxel;
		protected Hinge2 frontRightAxel;
		protected Hinge2 backLeftAxel;
		protected Hinge2 backRightAxel;
		/// <summary>
		/// Recreated on every BuildPhysic with one joint per mass block. Dispose walks it using
		/// massBlocks.Length.
		/// </summary>
		protected Fixed[] massBlocksJoints;

		// slides
		protected ParticleEmiter backLeftSlide;
		/// <summary>
		/// World position of the back-left wheel in the previous frame. While it is still the zero
		/// vector, Update does not reorient the tyre marks.
		/// </summary>
		protected Vector3 backLeftSlidePos;
		protected ParticleEmiter backRightSlide;
		protected Vector3 backRightSlidePos;

		// smoke
		protected ParticleEmiter smoke;

		// configuration information

		XmlConfig conf;

		/// <summary>
		/// Set in Create as wheel angular speeds: the linear top speed divided by the back wheel
		/// radius.
		/// </summary>
		protected float maxWheelSpeed;
		protected float maxCarSpeed;
		protected float maxWheelBackSpeed;

		protected float angleSpeed; // speed of rotaion of the front wheels
		
		protected float angleBackSpeed; // speed of rotation of the front wheels return
				
		private string location;

		/// <summary>
		/// Base steering rate in radians per second. Create copies it from anglespeed.
		/// </summary>
		protected float angleCurrentSpeed;
		/// <summary>
		/// How much speed slows steering. The rate drops by angleCurrentSpeed × velocityRelative ×
		/// angleVelocity.
		/// </summary>
		protected float angleVelocity;

		protected float angleMax;
		/// <summary>
		/// Steering angle applied now. Update moves it toward angleDestination each frame and never
		/// past it.
		/// </summary>
		protected float angleCurrent;
		protected float angleDestination;
		
		// engine   
		protected float power;
		protected float breakepower;
		protected float enginebreakepower;

		// wheels data
		protected float frontWheelRadius;
		protected float backWheelRadius;

		// car related data
		protected float velocityRelative;
		protected Vector3 carDir;
		protected float velocityLen;
		protected float angularVelocityLen;
		protected float carDirAngle;
		protected float velocityAngle;

		// car slide value
		protected float slideValue;

		// the y value of the ground when the car is standing
		protected float groundPosY;

		// slide sound
		private SoundEffect slideSound;

		// inner wheel slipper coef
		protected float innerWhellCeof = 1.25f;

		#endregion
		
		#region Camera Fields
		
		/// <summary>
		/// State of the chase camera's spring. It is reset by StayOnGround and moved in
		/// GetViewMatrix.
		/// </summary>
		private Vector3 cameraPosition;
		private Vector3 cameraVelocity;
		
		Vector3 targetDefaultTranslate;
		float targetVelocity;

		Vector3 cameraDefaultTranslate;
		Vector3 cameraStartTranslate;
		/// <summary>
		/// Scales the spring acceleration before it is added to the camera velocity, so a larger
		/// value makes the camera follow more tightly.
		/// </summary>
		float cameraInvMass;
		float cameraSpring;
		float cameraSmother;
		/// <summary>
		/// Multiplies the front-left steering angle to roll the camera's up vector.
		/// </summary>
		float prependicularCeofficient;

		/// <summary>
		/// Base field of view in radians. GetProjMatrix widens it with the square of relative
		/// speed.
		/// </summary>
		float cameraFov;
		float cameraFovVelocity;
		
		#endregion
		
		public Car(string name) : base(name)
		{
			
		}
		
		/// <summary>
		/// Places the car with its front wheel centres one radius above groundPosY. The chassis
		/// bottom goes at ground + radius − front y, and the wheel centre sits front y above that.
		/// For example, with ground 0, radius 0.35 and y −0.2, the chassis bottom is at 0.55 and
		/// the wheel centre at 0.35.
		/// </summary>
		public void StayOnGround(float carPosX, float carPosZ, float groundPosY, Matrix rotation)
		{
			// set the ground position
			this.groundPosY = groundPosY;
			
			// set start position for the car
			Vector3 pos = new Vector3(carPosX, 
				groundPosY + conf.GetFloat("/car/front/radius") - conf.GetFloat("/car/front/y"), 
				carPosZ);

			// groundPosY must be stored first, because Update compares wheel heights against it to
			// decide whether the tyres leave marks.
			BuildPhysic(pos, rotation);

			// set initial position for the camera
			cameraPosition = Vector3.TransformCoordinate(cameraStartTranslate, rotation) + pos;

			// Starting the spring at rest keeps the first frames from throwing the camera away
			// from its start offset.
			cameraVelocity = Vector3.Empty;
		}

		
		/// <summary>
		/// With physic true, it draws plain boxes and cylinders that match the collision shapes.
		/// Otherwise it loads the mesh files named in the spec. Each branch also sets wheel scaling
		/// and mass-block visibility to match, so switching modes leaves no stale scale.
		/// </summary>
		public void BuildMesh(bool physic)
		{
			if (physic)
			{
				Material mat = new Material();
				mat.AmbientColor = new ColorValue(255, 0, 0);
				mat.DiffuseColor = new ColorValue(255, 0, 0);
				mat.EmissiveColor = new ColorValue(100, 100, 100);

				Material whellMat = new Material();
				whellMat.AmbientColor = new ColorValue(40, 40, 40);
				whellMat.DiffuseColor = new ColorValue(40, 40, 40);
				whellMat.EmissiveColor = new ColorValue(40, 40, 40);

				// chassis motor box
				chassis.CreateMeshBox(conf.GetFloat("/car/chassis/width"),
					conf.GetFloat("/car/chassis/height"),
					conf.GetFloat("/car/chassis/depth"),
					mat);

				// mass blocks
				for (int i = 0; i < massBlocks.Length; ++i)
				{
					// The green shade steps by 50 per block: 100, 150, 200 and so on.
					mat.DiffuseColor = new ColorValue(0, (byte)(100 + 50 * i), 0);
					massBlocks[i].CreateMeshBox(conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/width"),
						conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/height"),
						conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/depth"),
						mat);

					massBlocks[i].Visible = true;
				}

				// front left wheel
				frontLeftWheel.CreateMeshCylinder(conf.GetFloat("/car/front/radius"),
					conf.GetFloat("/car/front/radius"),
					conf.GetFloat("/car/front/width"),
					10,
					2,
					whellMat);
				// The generated cylinder already has the wheel's size, so no scaling is applied.
				// The file-mesh branch instead scales by radius, radius and width.
				frontLeftWheel.Scaling = Matrix.Identity;

				//front right wheel
				frontRightWheel.CreateMeshCylinder(conf.GetFloat("/car/front/radius"),
					conf.GetFloat("/car/front/radius"),
					conf.GetFloat("/car/front/width"),
					10,
					2,
					whellMat);
				frontRightWheel.Scaling = Matrix.Identity;

				// back left wheel
				backLeftWheel.CreateMeshCylinder(conf.GetFloat("/car/back/radius"),
					conf.GetFloat("/car/back/radius"),
					conf.GetFloat("/car/back/width"),
					10,
					2,
					whellMat);
				backLeftWheel.Scaling = Matrix.Identity;

				// back right wheel
				backRightWheel.CreateMeshCylinder(conf.GetFloat("/car/back/radius"),
					conf.GetFloat("/car/back/radius"),
					conf.GetFloat("/car/back/width"),
					10,
					2,
					whellMat);
				backRightWheel.Scaling = Matrix.Identity;
			}
			else
			{
				// Mesh paths in the spec are relative to the folder that holds the spec file.
				chassis.CreateMeshFromFile(conf.Folder + "\\" + conf.GetString("/car/chassis/mesh"));

				for (int i = 0; i < massBlocks.Length; ++i)
				{
					massBlocks[i].Visible = false;
				}

				// front left wheel
				frontLeftWheel.CreateMeshFromFile(conf.Folder + "\\" + conf.GetString("/car/front/mesh"));
				frontLeftWheel.Scaling = Matrix.Scaling(conf.GetFloat("/car/front/radius"),
					conf.GetFloat("/car/front/radius"),
					conf.GetFloat("/car/front/width"));

				//front right wheel
				frontRightWheel.CreateMeshFromFile(conf.Folder + "\\" + conf.GetString("/car/front/mesh"));
				frontRightWheel.Scaling = Matrix.Scaling(conf.GetFloat("/car/front/radius"),
					conf.GetFloat("/car/front/radius"),
					conf.GetFloat("/car/front/width"));


				// back left wheel
				backLeftWheel.CreateMeshFromFile(conf.Folder + "\\" + conf.GetString("/car/back/mesh"));
				backLeftWheel.Scaling = Matrix.Scaling(conf.GetFloat("/car/back/radius"),
					conf.GetFloat("/car/back/radius"),
					conf.GetFloat("/car/back/width"));

				// back right wheel
				backRightWheel.CreateMeshFromFile(conf.Folder + "\\" + conf.GetString("/car/back/mesh"));
				backRightWheel.Scaling = Matrix.Scaling(conf.GetFloat("/car/back/radius"),
					conf.GetFloat("/car/back/radius"),
					conf.GetFloat("/car/back/width"));

				// Loads mesh[1] to mesh[11] through ResourceCenter. Dispose gives each one back
				// there.
				if (driver != null)
				{
					driverMeshes = new MeshID[11];
					for (int i = 0; i < driverMeshes.Length; ++i)
					{
						driverMeshes[i] = ResourceCenter.Instance().CreateMeshFromFile(
							conf.Folder + "\\" + conf.GetString("/car/driver/mesh[" + (i+1) + "]"));
					}

					// Index 11 / 2 = 5, the pose Update also shows when the steering angle is
					// zero.
					driver.MeshID = driverMeshes[driverMeshes.Length / 2];
				}
			}
		}

		/// <summary>
		/// Called from Create with the origin and identity rotation, then again by StayOnGround and
		/// the Translate and Rotation setters. Each call recreates every body in place and destroys
		/// and rebuilds all joints. Position is the chassis bottom, and rotation turns every
		/// configured offset from the car frame to the world frame.
		/// </summary>
		public void BuildPhysic(Vector3 position, Matrix rotation)
		{
			// chassis body
			chassis.CreatePhysicalBox(conf.GetFloat("/car/chassis/mass"),
				conf.GetFloat("/car/chassis/width"),
				conf.GetFloat("/car/chassis/height"),
				conf.GetFloat("/car/chassis/depth"),
				true);
			chassis.Bounce = conf.GetFloat("/car/chassis/bounce");
			chassis.Mu = conf.GetFloat("/car/chassis/mu");
			// The chassis centre goes half its height above position, so the spec's
			// bottom-relative offsets line up.
			chassis.Translate = new Vector3(position.X,
				position.Y + conf.GetFloat("/car/chassis/height") * 0.5f,
				position.Z);
			chassis.Rotation = rotation;
			// Velocity drag is added only when this object is a CarInputable.
			if (this is CarInputable)
			{
				chassis.OdeBody.ApplyAngularVelocityDrag(0.4f);
				chassis.OdeBody.ApplyLinearVelocityDrag(0.4f);
			}

			// mass block
			for (int i = 0; i < massBlocks.Length; ++i)
			{
				massBlocks[i].CreatePhysicalBox(conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/mass"),
					conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/width"),
					conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/height"),
					conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/depth"),
					true);

				massBlocks[i].Bounce = conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/bounce");
				massBlocks[i].Mu = conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/mu");
				// Block offsets are given in the car frame. They are rotated before being added,
				// so blocks stay in place when the car is turned.
				massBlocks[i].Translate = Vector3.TransformCoordinate(new Vector3(conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/x"),
					conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/y"),
					conf.GetFloat("/car/chassis/massblock[" + (i + 1) + "]/z")), rotation) + position;
				massBlocks[i].Rotation = rotation;
				// Collision bits come straight from the spec, per block.
				massBlocks[i].CollideBits = (uint)conf.GetInt("/car/chassis/massblock[" + (i + 1) + "]/collidebits");
			}

			// front left wheel
			frontLeftWheel.CreatePhysicalCylinder(conf.GetFloat("/car/front/mass"),
				conf.GetFloat("/car/front/radius"),
				Math.Max(0.0f, conf.GetFloat("/car/front/width") - 2 * conf.GetFloat("/car/front/radius")),
				true);
			frontLeftWheel.Mu = conf.GetFloat("/car/front/mu");
			frontLeftWheel.Bounce = conf.GetFloat("/car/front/bounce");
			// Left wheels take the negated x offset, so one x value in the spec places both sides
			// symmetrically.
			frontLeftWheel.Translate = Vector3.TransformCoordinate(new Vector3(-conf.GetFloat("/car/front/x"),
				conf.GetFloat("/car/front/y"),
				conf.GetFloat("/car/front/z")), rotation) + position;
			// Left and right wheels are turned a quarter turn about Y in opposite directions.
			frontLeftWheel.Rotation = rotation * Matrix.RotationY((float)(Math.PI / 2));

			//front right wheel
			frontRightWheel.CreatePhysicalCylinder(conf.GetFloat("/car/front/mass"),
				conf.GetFloat("/car/front/radius"),
				Math.Max(0f, conf.GetFloat("/car/front/width") - 2 * conf.GetFloat("/car/front/radius")),
				true);
			frontRightWheel.Translate = Vector3.TransformCoordinate(new Vector3(conf.GetFloat("/car/front/x"),
				conf.GetFloat("/car/front/y"),
				conf.GetFloat("/car/front/z")), rotation) + position;
			frontRightWheel.Rotation = rotation * Matrix.RotationY(-(float)(Math.PI / 2));
			frontRightWheel.Mu = conf.GetFloat("/car/front/mu");
			frontRightWheel.Bounce = conf.GetFloat("/car/front/bounce");

			// back left wheel
			backLeftWheel.CreatePhysicalCylinder(conf.GetFloat("/car/back/mass"),
				conf.GetFloat("/car/back/radius"),
				Math.Max(0f, conf.GetFloat("/car/back/width") - 2 * conf.GetFloat("/car/back/radius")),
				true);
			backLeftWheel.Translate = Vector3.TransformCoordinate(new Vector3(-conf.GetFloat("/car/back/x"),
				conf.GetFloat("/car/back/y"),
				conf.GetFloat("/car/back/z")), rotation) + position;
			backLeftWheel.Rotation = rotation * Matrix.RotationY((float)(Math.PI / 2));
			backLeftWheel.Mu = conf.GetFloat("/car/back/mu");
			backLeftWheel.Bounce = conf.GetFloat("/car/back/bounce");

			// back right wheel
			backRightWheel.CreatePhysicalCylinder(conf.GetFloat("/car/back/mass"),
				conf.GetFloat("/car/back/radius"),
				Math.Max(0f, conf.GetFloat("/car/back/width") - 2 * conf.GetFloat("/car/back/radius")),
				true);
			backRightWheel.Translate = Vector3.TransformCoordinate(new Vector3(conf.GetFloat("/car/back/x"),
				conf.GetFloat("/car/back/y"),
				conf.GetFloat("/car/back/z")), rotation) + position;
			backRightWheel.Rotation = rotation * Matrix.RotationY(-(float)(Math.PI / 2));
			backRightWheel.Mu = conf.GetFloat("/car/back/mu");
			backRightWheel.Bounce = conf.GetFloat("/car/back/bounce");

			// joints

			// mass block joints
			if (massBlocksJoints != null)
			{
				// On a rebuild, the previous Fixed joints are destroyed before new ones are made.
				// Any exception from Destroy is swallowed.
				for (int i = 0; i < massBlocksJoints.Length; ++i)
				{
					try
					{
						massBlocksJoints[i].Destroy();
					}
					catch (Exception e)
					{

					}
				}
			}

			massBlocksJoints = new Fixed[massBlocks.Length];
			for (int i = 0; i < massBlocks.Length; ++i)
			{
				// Each block is welded to the chassis at the block's current position. Fix locks
				// the relative pose as it is now, so the translations must already be set.
				massBlocksJoints[i] = new Fixed(GameWorld.Instance().OdeWorld);
				massBlocksJoints[i].Attach(massBlocks[i].OdeBody, chassis.OdeBody);
				massBlocksJoints[i].Anchor = massBlocks[i].Translate;
				massBlocksJoints[i].Fix();
			}

			// joint for front left whell
			try
			{
				// On the first BuildPhysic the axle fields are still null. The call then throws,
				// and the empty catch lets construction continue.
				frontLeftAxel.Destroy();
			}
			catch (Exception e)
			{

			}
			frontLeftAxel = new Hinge2(GameWorld.Instance().OdeWorld);
			frontLeftAxel.Attach(chassis.OdeBody, frontLeftWheel.OdeBody);
			frontLeftAxel.Anchor = frontLeftWheel.Translate;
			// Axis 1 is the car's up axis (steering and suspension). Axis 2 is its sideways axis
			// (wheel spin). Both are rotated into the world frame with the car.
			frontLeftAxel.Axis1 = Vector3.TransformCoordinate(new Vector3(0, 1, 0), rotation);
			frontLeftAxel.Axis2 = Vector3.TransformCoordinate(new Vector3(-1, 0, 0), rotation);
			// Equal low and high stops at 0 lock steering straight. Update later moves both stops
			// to the current steering angle.
			frontLeftAxel.LoStop = 0;
			frontLeftAxel.HiStop = 0;
			frontLeftAxel.MaxForce = 0;
			frontLeftAxel.StopERP = 0.9f;
			frontLeftAxel.StopCFM = 0.0f;
			// The suspension softness along axis 1 comes from the spec.
			frontLeftAxel.SuspensionCFM = conf.GetFloat("/car/front/cfm");

			// joint for front right whell
			try
			{
				frontRightAxel.Destroy();
			}
			catch (Exception e)
			{

			}
			frontRightAxel = new Hinge2(GameWorld.Instance().OdeWorld);
			frontRightAxel.Attach(chassis.OdeBody, frontRightWheel.OdeBody);
			frontRightAxel.Anchor = frontRightWheel.Translate;
			frontRightAxel.Axis1 = Vector3.TransformCoordinate(new Vector3(0, 1, 0), rotation);
			frontRightAxel.Axis2 = Vector3.TransformCoordinate(new Vector3(1, 0, 0), rotation);
			frontRightAxel.LoStop = 0;
			frontRightAxel.HiStop = 0;
			frontRightAxel.MaxForce = 0;
			frontRightAxel.SuspensionCFM = conf.GetFloat("/car/front/cfm");

			// joint for back left wheel
			try
			{
				backLeftAxel.Destroy();
			}
			catch (Exception e)
			{

			}
			backLeftAxel = new Hinge2(GameWorld.Instance().OdeWorld);
			backLeftAxel.Attach(chassis.OdeBody, backLeftWheel.OdeBody);
			backLeftAxel.Anchor = backLeftWheel.Translate;
			backLeftAxel.Axis1 = Vector3.TransformCoordinate(new Vector3(0, 1, 0), rotation);
			backLeftAxel.Axis2 = Vector3.TransformCoordinate(new Vector3(-1, 0, 0), rotation);
			backLeftAxel.LoStop = backLeftAxel.HiStop = 0;
			backLeftAxel.SuspensionCFM = conf.GetFloat("/car/back/cfm");
			// The back axles get a motor force of 1000 on axis 1. Together with the zero stops,
			// this holds the back wheels straight.
			backLeftAxel.MaxForce = 1000;

			// joint for back right wheel
			try
			{
				backRightAxel.Destroy();
			}
			catch (Exception e)
			{

			}
			backRightAxel = new Hinge2(GameWorld.Instance().OdeWorld);
			backRightAxel.Attach(chassis.OdeBody, backRightWheel.OdeBody);
			backRightAxel.Anchor = backRightWheel.Translate;
			backRightAxel.Axis1 = Vector3.TransformCoordinate(new Vector3(0, 1, 0), rotation);
			backRightAxel.Axis2 = Vector3.TransformCoordinate(new Vector3(-1, 0, 0), rotation);
			backRightAxel.LoStop = backRightAxel.HiStop = 0;
			backRightAxel.SuspensionCFM = conf.GetFloat("/car/back/cfm");
			backRightAxel.MaxForce = 1000;
			backRightAxel.StopERP = 0.9f;
			backRightAxel.StopCFM = 0.0f;
		}


		/// <summary>
		/// Must run before any other member is used, because it sets conf and creates every child
		/// object. graphicsDetails of 10 or more enables tyre marks, and 6 or more enables smoke.
		/// </summary>
		public void Create(string specFile, int graphicsDetails)
		{
			conf = new XmlConfig(specFile);

			// immitate engine speed and breake stats

			maxCarSpeed = (conf.GetFloat("/car/maxspeed"))*0.2777778f;
			maxWheelSpeed = maxCarSpeed/(conf.GetFloat("/car/back/radius"));
			maxWheelBackSpeed = (conf.GetFloat("/car/maxbackspeed")*0.2777778f)/(conf.GetFloat("/car/back/radius"));
			
			power = conf.GetFloat("/car/power");
			
			angleSpeed = conf.GetFloat("/car/front/anglespeed");
			angleBackSpeed = conf.GetFloat("/car/front/anglebackspeed");
			angleCurrentSpeed = angleSpeed;
			angleVelocity = conf.GetFloat("/car/front/anglevelocity");

			// The spec gives the steering limit in degrees, and it is stored in radians.
			angleMax = (float)(conf.GetFloat("/car/front/maxangle")*Math.PI/180.0);
			angleCurrent = 0;

			breakepower = conf.GetFloat("/car/breakepower");
			enginebreakepower = conf.GetFloat("/car/enginebreakepower");
			
			frontWheelRadius = conf.GetFloat("/car/front/radius");
			backWheelRadius = conf.GetFloat("/car/back/radius");

			// chase camera: offsets in the car's frame, the spring that pulls the camera after
			// the car, and the field of view in degrees that widens with speed
			cameraDefaultTranslate = new Vector3(conf.GetFloat("/car/camera/position/x"),
				conf.GetFloat("/car/camera/position/y"),
				conf.GetFloat("/car/camera/position/z"));
			cameraStartTranslate = new Vector3(conf.GetFloat("/car/camera/start/x"),
				conf.GetFloat("/car/camera/start/y"),
				conf.GetFloat("/car/camera/start/z"));
			targetDefaultTranslate = new Vector3(conf.GetFloat("/car/camera/target/x"),
				conf.GetFloat("/car/camera/target/y"),
				conf.GetFloat("/car/camera/target/z"));
			targetVelocity = conf.GetFloat("/car/camera/targetvelocity");
			cameraInvMass = conf.GetFloat("/car/camera/invmass");
			cameraSpring = conf.GetFloat("/car/camera/spring");
			cameraSmother = conf.GetFloat("/car/camera/smother");
			prependicularCeofficient = conf.GetFloat("/car/camera/perpendicular");
			cameraFov = (float)(conf.GetFloat("/car/camera/fov") * Math.PI / 180.0);
			cameraFovVelocity = conf.GetFloat("/car/camera/fovvelocity");

			// sound

			if (conf.NodeExist("/car/enginesound"))
			{
				// Sound is a member that Update drives every frame with the wheel spin ratio.
				Sound = new SoundEffect(conf.Folder + "\\" + conf.GetString("/car/enginesound/file"));
				Sound.MinFreq = conf.GetInt("/car/enginesound/minfreq");
				Sound.MaxFreq = conf.GetInt("/car/enginesound/maxfreq");
				Sound.MinDistance = conf.GetFloat("/car/enginesound/mindistance");
				Sound.MaxDistance = conf.GetFloat("/car/enginesound/maxdistance");
			}

			if (conf.NodeExist("/car/slidesound"))
			{
				slideSound = new SoundEffect(conf.Folder + "\\" + conf.GetString("/car/slidesound/file"));
				slideSound.MinDistance = conf.GetFloat("/car/slidesound/mindistance");
				slideSound.MaxDistance = conf.GetFloat("/car/slidesound/maxdistance");
				// The skid sound follows this car's position.
				slideSound.Source = this;
			}

			chassis = new PhysicalModel("chassis");

			if (conf.NodeExist("/car/chassis/collisionsound"))
			{
				chassis.CollisionSound = new SoundEffect(conf.Folder + "\\" + conf.GetString("/car/chassis/collisionsound/file"));
				chassis.CollisionSound.MinDistance = conf.GetFloat("/car/chassis/collisionsound/mindistance");
				chassis.CollisionSound.MaxDistance = conf.GetFloat("/car/chassis/collisionsound/maxdistance");
				chassis.CollisionSound.Mode = SoundEffect.AbsolutePosition;
			}

			// The number of massblock nodes sets the array size. Zero nodes give an empty array,
			// and every loop over it then does nothing.
			massBlocks = new PhysicalModel[conf.GetNumNodes("/car/chassis/massblock")];
			for (int i = 0; i < massBlocks.Length; ++i)
			{
				massBlocks[i] = new PhysicalModel("massBlock_" + (i + 1));
			}

			frontLeftWheel = new Engine.PhysicalModel("frontLeftWheel");
			frontRightWheel = new Engine.PhysicalModel("frontRightWheel");
			backLeftWheel = new Engine.PhysicalModel("backLeftWheel");
			backRightWheel = new Engine.PhysicalModel("backRightWheel");

			// The wheels, mass blocks and driver are children of the chassis, not of the car. The
			// car's Render, Update and device loops only reach them through the chassis.
			chassis.AddChild(frontLeftWheel);
			chassis.AddChild(frontRightWheel);
			chassis.AddChild(backLeftWheel);
			chassis.AddChild(backRightWheel);

			for (int i = 0; i < massBlocks.Length; ++i)
			{
				chassis.AddChild(massBlocks[i]);
			}

			// add chassis
			AddChild(chassis);

			if (conf.NodeExist("/car/driver"))
			{
				driver = new Model("driver");
				driver.Translate = new Vector3(conf.GetFloat("/car/driver/x"),
					conf.GetFloat("/car/driver/y"),
					conf.GetFloat("/car/driver/z"));
				chassis.AddChild(driver);
			}

			// build physic
			BuildPhysic(Vector3.Empty, Matrix.Identity);

			// build mesh
			BuildMesh(false);

			// slide
			if (graphicsDetails >= 10 && conf.NodeExist("/car/back/slide"))
			{
				backLeftSlide = new ParticleEmiter("backLeftSlide", conf.Folder + "\\" + conf.GetString("/car/back/slide/texture"));
				// Emission starts at zero productivity. Update raises it only while the car is
				// sliding.
				backLeftSlide.Amount = int.MaxValue;
				backLeftSlide.AnimatedAlpha = false;
				backLeftSlide.AnimatedPosition = false;
				backLeftSlide.Color = Color.FromArgb(18, 255, 255, 255).ToArgb();
				backLeftSlide.ParticleSize = conf.GetFloat("/car/back/slide/size");
				backLeftSlide.EmiterSize =
					new Vector3(conf.GetFloat("/car/back/width") - backLeftSlide.ParticleSize, 0.01f, conf.GetFloat("/car/back/radius"));
				backLeftSlide.StartVelocity = new Vector3(0.0f, 0.0f, 0.0f);
				backLeftSlide.StartVelocityMargin = new Vector3(0.0f, 0.0f, 0.0f);
				backLeftSlide.Gravity = new Vector3(0.0f, 0.0f, 0.0f);
				backLeftSlide.Productivity = 0.0f;
				backLeftSlide.LifeTime = conf.GetFloat("/car/back/slide/lifetime");
				backLeftSlide.LifeTimeMargin = conf.GetFloat("/car/back/slide/lifetime") * 0.2f;
				// The emitter sits just above the bottom of the back wheels: wheel y minus the
				// diameter, plus 0.02. Its emitter depth starts at one radius.
				backLeftSlide.Translate = new Vector3(-conf.GetFloat("/car/back/x"), 
					conf.GetFloat("/car/back/y") - 2 * conf.GetFloat("/car/back/radius") + 0.02f, 
					conf.GetFloat("/car/back/z"));
				AddChild(backLeftSlide);

				backRightSlide = new ParticleEmiter("backRightSlide", conf.Folder + "\\" + conf.GetString("/car/back/slide/texture"));
				backRightSlide.Amount = int.MaxValue;
				backRightSlide.AnimatedAlpha = false;
				backRightSlide.AnimatedPosition = false;
				backRightSlide.Color = Color.FromArgb(18, 255, 255, 255).ToArgb();
				backRightSlide.ParticleSize = conf.GetFloat("/car/back/slide/size");
				backRightSlide.EmiterSize =
					new Vector3(conf.GetFloat("/car/back/width") - backRightSlide.ParticleSize, 0.01f, conf.GetFloat("/car/back/radius"));
				backRightSlide.StartVelocity = new Vector3(0.0f, 0.0f, 0.0f);
				backRightSlide.StartVelocityMargin = new Vector3(0.0f, 0.0f, 0.0f);
				backRightSlide.Gravity = new Vector3(0.0f, 0.0f, 0.0f);
				backRightSlide.Productivity = 0.0f;
				backRightSlide.LifeTime = conf.GetFloat("/car/back/slide/lifetime");
				backRightSlide.LifeTimeMargin = conf.GetFloat("/car/back/slide/lifetime") * 0.2f;
				backRightSlide.Translate = new Vector3(conf.GetFloat("/car/back/x"),
					conf.GetFloat("/car/back/y") - 2*conf.GetFloat("/car/back/radius") + 0.02f,
					conf.GetFloat("/car/back/z"));
				AddChild(backRightSlide);
			}

			// smoke
			if (graphicsDetails >= 6 && conf.NodeExist("/car/smoke"))
			{
				smoke = new ParticleEmiter("smoke", conf.Folder + "\\" + conf.GetString("/car/smoke/texture"));
				smoke.Amount = int.MaxValue;
				smoke.AnimatedAlpha = true;
				smoke.AnimatedPosition = true;
				smoke.Color = Color.FromArgb(40, 255, 255, 255).ToArgb();
				smoke.ParticleSize = conf.GetFloat("/car/smoke/size");
				// Update keeps resetting the depth to 0.3 each frame, while productivity and
				// lifetime change with speed.
				smoke.EmiterSize = new Vector3(0.15f, 0.15f, 0.3f);
				smoke.StartVelocity = new Vector3(0.0f, 0.0f, -0.1f);
				smoke.StartVelocityMargin = new Vector3(0.3f, 0f, 0.3f);				
				smoke.Gravity = new Vector3(0.0f, 1.0f, 0.0f);
				smoke.LifeTime = 0.0f;
				smoke.LifeTimeMargin = 0.2f;
				smoke.Translate = new Vector3(conf.GetFloat("/car/smoke/x"),
					conf.GetFloat("/car/smoke/y"),
					conf.GetFloat("/car/smoke/z"));
				smoke.Productivity = 0.0f;
				AddChild(smoke);
			}
		}

		/// <summary>
		/// Only the car's direct children are visited: the chassis and the emitters added in
		/// Create.
		/// </summary>
		public void Render(Device device, float range, uint materialsType)
		{
			foreach (Object3D obj in children.Values)
			{
				if (obj is IRenderable)
				{
					(obj as IRenderable).Render(device, range, materialsType);
				}
			}
		}

		/// <summary>
		/// Speed figures are worked out first because the steering, driver pose, sound, smoke and
		/// slide steps below all read them. slideValue needs both the body speed and the back-left
		/// wheel spin.
		/// </summary>
		public virtual void Update(double time, float dT)
		{
			velocityLen = Velocity.Length();
			velocityRelative = velocityLen / maxCarSpeed;
			angularVelocityLen = backLeftWheel.OdeBody.AngularVelocity.Length();
			carDir = Vector3.TransformCoordinate(new Vector3(0, 0, 1), Rotation);
			carDirAngle = (float)Math.Atan2(carDir.Z, carDir.X);
			velocityAngle = (float)Math.Atan2(Velocity.Z, Velocity.X);

			// Slip estimate: the gap between body speed and rolling speed, plus a term from the
			// sine of the angle between velocity and heading. It uses the back-left wheel's spin
			// times its radius. When it exceeds slideMinLimit, tyre marks and the skid sound start.
			slideValue = 1.1f*Math.Abs(velocityLen - angularVelocityLen * backWheelRadius) + (float)Math.Sin(velocityAngle - carDirAngle) * 0.8f;

			// normalize direction
			if (angleCurrent < angleDestination)
			{
				// The steering rate falls with speed unless the target is zero, so wheels return
				// to centre at full rate. For example, with rate 2, velocityRelative 0.5 and
				// angleVelocity 0.6, the rate is 2 − 2 × 0.5 × 0.6 = 1.4 rad/s. At dT 0.02 that is
				// 0.028 rad per frame.
				angleCurrent += (angleCurrentSpeed - (angleDestination == 0.0f ? 0.0f : angleCurrentSpeed * velocityRelative * angleVelocity)) * dT;

				if (angleCurrent > angleDestination)
				{
					angleCurrent = angleDestination;
				}

				// When angleCurrent is positive, the right wheel takes the angle and the left
				// wheel 1.25 times it; when negative, the other way round. For example, 0.2 gives
				// 0.2 right and 0.25 left. HiStop is set before LoStop while the angle rises, so
				// low never exceeds high after each assignment.
				frontRightAxel.HiStop = angleCurrent > 0 ? angleCurrent : innerWhellCeof * angleCurrent;
				frontRightAxel.LoStop = angleCurrent > 0 ? angleCurrent : innerWhellCeof * angleCurrent;
				frontLeftAxel.HiStop = angleCurrent < 0 ? angleCurrent : innerWhellCeof * angleCurrent;
				frontLeftAxel.LoStop = angleCurrent < 0 ? angleCurrent : innerWhellCeof * angleCurrent;
			}
			else if (angleCurrent > angleDestination)
			{
				angleCurrent -= (angleCurrentSpeed - (angleDestination == 0.0f ? 0.0f : angleCurrentSpeed * velocityRelative * angleVelocity)) * dT;

				if (angleCurrent < angleDestination)
				{
					angleCurrent = angleDestination;
				}

				// While the angle falls, LoStop is lowered first, for the same reason as the
				// rising branch.
				frontRightAxel.LoStop = angleCurrent > 0 ? angleCurrent : innerWhellCeof * angleCurrent;
				frontRightAxel.HiStop = angleCurrent > 0 ? angleCurrent : innerWhellCeof * angleCurrent;
				frontLeftAxel.LoStop = angleCurrent < 0 ? angleCurrent : innerWhellCeof * angleCurrent;
				frontLeftAxel.HiStop = angleCurrent < 0 ? angleCurrent : innerWhellCeof * angleCurrent;
			}

			// update children
			foreach (Object3D obj in children.Values)
			{
				if (obj is IDynamic)
				{
					(obj as IDynamic).Update(time, dT);
				}
			}

			// calculate 
			if (driver != null)
			{
				// The steering angle maps to one of eleven poses. The angle is scaled by 1.5 /
				// angleMax and clamped to ±1, then multiplied by 5 and truncated. For example, a
				// third of angleMax gives 0.5, frame 2 and mesh index 3; a full left or right lock
				// gives index 0 or 10.
				float angleRelative = (float)Math.Min((angleCurrent * 1.5) / angleMax, 1);
				angleRelative = (float)Math.Max(angleRelative, -1);

				int frame = (int)(angleRelative * 5.0f);

				driver.MeshID = driverMeshes[5 - frame];
			}

			if (Sound != null)
			{
				// The ratio of back-left wheel spin to the top wheel speed: 1 at the limit, and
				// above 1 if the wheels overspin.
				Sound.Frequency = angularVelocityLen / maxWheelSpeed;

				Sound.Update();
			}

			// smoke
			if (smoke != null)
			{
				// Smoke is produced only below 45% of top speed, at (1 − v) × 100. For example, v
				// = 0.2 gives productivity 80 and lifetime 2 × 0.81 = 1.62. Lifetime shrinks
				// toward 0.02 at full speed.
				smoke.Productivity = velocityRelative < 0.45f ? (1.0f - velocityRelative) * 100f : 0f;
				smoke.LifeTime = 2 * (1.01f - velocityRelative);
				smoke.EmiterSize = new Vector3(smoke.EmiterSize.X, smoke.EmiterSize.Y, 0.3f);
			}

			// slide
			if (slideValue > slideMinLimit)
			{			
				// play slide sound
				if (backRightSlide != null && backLeftSlide != null)
				{
					// A wheel leaves marks only while its centre is within one radius of the
					// ground height that StayOnGround stored.
					if (backLeftWheel.Translate.Y - groundPosY <= backWheelRadius)
					{
						backLeftSlide.Productivity = slideValue * 55f;
					}
					else
					{
						backLeftSlide.Productivity = 0f;
					}

					if (backRightWheel.Translate.Y - groundPosY <= backWheelRadius)
					{
						backRightSlide.Productivity = slideValue * 55f;
					}
					else
					{
						backRightSlide.Productivity = 0f;
					}

					// Each emitter is turned toward the wheel's movement since last frame and
					// stretched to that distance, so the marks follow the path.
					if (backLeftSlidePos != Vector3.Empty)
					{
						Vector3 dir = backLeftWheel.Translate - backLeftSlidePos;
						float backLeftAngle = (float)Math.Atan2(dir.Z, dir.X);
						backLeftSlide.Rotation = Matrix.RotationY(carDirAngle - backLeftAngle);
						backLeftSlide.EmiterSize = new Vector3(backLeftSlide.EmiterSize.X, backLeftSlide.EmiterSize.Y, dir.Length());

						dir = backRightWheel.Translate - backRightSlidePos;
						float backRightAngle = (float)Math.Atan2(dir.Z, dir.X);
						backRightSlide.Rotation = Matrix.RotationY(carDirAngle - backRightAngle);
						backRightSlide.EmiterSize = new Vector3(backRightSlide.EmiterSize.X, backRightSlide.EmiterSize.Y, dir.Length());
					}
				}

				// Play is called on every frame of a slide.
				if (slideSound != null)
				{
					slideSound.Play();
				}
			}
			else
			{
				// stop slide sound
				if (backRightSlide != null && backLeftSlide != null)
				{
					backLeftSlide.Productivity = 0f;
					backRightSlide.Productivity = 0f;
				}

				if (slideSound != null)
				{
					slideSound.Stop();
				}
			}
			// keep slide wheel pos
			backLeftSlidePos = backLeftWheel.Translate;
			backRightSlidePos = backRightWheel.Translate;

			HasMoved = true;
		}

		/// <summary>
		/// Adds the wheels, then the chassis, then the mass blocks. RemoveFromOdeSpace takes them
		/// out in the reverse order.
		/// </summary>
		public void AddToOdeSpace()
		{
			if (frontLeftWheel != null) frontLeftWheel.AddToOdeSpace();
			if (frontRightWheel != null) frontRightWheel.AddToOdeSpace();
			if (backLeftWheel != null) backLeftWheel.AddToOdeSpace();
			if (backRightWheel != null) backRightWheel.AddToOdeSpace();

			if (chassis != null) chassis.AddToOdeSpace();

			// Unlike the other parts, massBlocks is not null-checked, so Create must have run.
			for (int i = 0; i < massBlocks.Length; ++i)
			{
				massBlocks[i].AddToOdeSpace();
			}
		}


		public void RemoveFromOdeSpace()
		{
			for (int i = 0; i < massBlocks.Length; ++i)
			{
				massBlocks[i].RemoveFromOdeSpace();
			}

			if (chassis != null) chassis.RemoveFromOdeSpace();

			if (frontLeftWheel != null) frontLeftWheel.RemoveFromOdeSpace();
			if (frontRightWheel != null) frontRightWheel.RemoveFromOdeSpace();
			if (backLeftWheel != null) backLeftWheel.RemoveFromOdeSpace();
			if (backRightWheel != null) backRightWheel.RemoveFromOdeSpace();
		}

		/// <summary>
		/// Releases the base object first, then each body, joint, driver mesh, sound and emitter.
		/// Each field is set to null so no later call reaches a disposed object.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			if (chassis != null)
			{
				chassis.Dispose();
				chassis = null;
			}

			for (int i = 0; i < massBlocks.Length; ++i)
			{
				if (massBlocks[i] != null)
				{
					massBlocks[i].Dispose();
					massBlocks[i] = null;
				}
			}

			if (frontLeftWheel != null)
			{
				frontLeftWheel.Dispose();
				frontLeftWheel = null;
			}

			if (frontRightWheel != null)
			{
				frontRightWheel.Dispose();
				frontRightWheel = null;
			}

			if (backLeftWheel != null)
			{
				backLeftWheel.Dispose();
				backLeftWheel = null;
			}

			if (backRightWheel != null)
			{
				backRightWheel.Dispose();
				backRightWheel = null;
			}

			try
			{
				frontLeftAxel.Destroy();
			}
			catch (Exception e)
			{

			}

			try
			{
				frontRightAxel.Destroy();
			}
			catch (Exception e)
			{

			}

			try
			{
				backLeftAxel.Destroy();
			}
			catch (Exception e)
			{

			}

			try
			{
				backRightAxel.Destroy();
			}
			catch (Exception e)
			{

			}

			// The joints array was sized from massBlocks.Length in BuildPhysic, so both arrays are
			// walked with the same bound.
			for (int i = 0; i < massBlocks.Length; ++i)
			{
				try
				{
					massBlocksJoints[i].Destroy();
					massBlocksJoints[i] = null;
				}
				catch (Exception e)
				{

				}
			}

			// dispose driver
			if (driver != null)
			{
				driver.Dispose();
				driver = null;

				// These meshes were loaded through ResourceCenter in BuildMesh, so they are
				// released there and not by the driver model.
				for (int i = 0; i < driverMeshes.Length; ++i)
				{
					ResourceCenter.Instance().DisposeMesh(driverMeshes[i]);
				}
			}

			// dispose slide sound
			if (slideSound != null)
			{
				slideSound.Dispose();
				slideSound = null;
			}

			// slide
			if (backLeftSlide != null)
			{
				backLeftSlide.Dispose();
				backLeftSlide = null;
			}

			if (backRightSlide != null)
			{
				backRightSlide.Dispose();
				backRightSlide = null;
			}

			// smoke
			if (smoke != null)
			{
				smoke.Dispose();
				smoke = null;
			}

		}

		/// <summary>
		/// Device events go to the car's direct children that implement IDeviceDepended.
		/// </summary>
		public void OnCreateDevice(Device device, SurfaceDescription backBufferDescription)
		{
			foreach (Object3D obj in children.Values)
			{
				if (obj is IDeviceDepended)
				{
					(obj as IDeviceDepended).OnCreateDevice(device, backBufferDescription);
				}
			}
		}

		public void OnResetDevice(Device device, SurfaceDescription backBufferDescription)
		{
			foreach (Object3D obj in children.Values)
			{
				if (obj is IDeviceDepended)
				{
					(obj as IDeviceDepended).OnResetDevice(device, backBufferDescription);
				}
			}
		}

		public void OnLostDevice()
		{
			foreach (Object3D obj in children.Values)
			{
				if (obj is IDeviceDepended)
				{
					(obj as IDeviceDepended).OnLostDevice();
				}
			}
		}

		public void OnDestroyDevice()
		{
			foreach (Object3D obj in children.Values)
			{
				if (obj is IDeviceDepended)
				{
					(obj as IDeviceDepended).OnDestroyDevice();
				}
			}
		}

		#region ICamera Implementation

		/// <summary>
		/// The target point is the configured offset, with Z scaled by 1 − velocityRelative ×
		/// cameraFovVelocity and turned by the chassis rotation. For example, Z −6 at v 0.5 with
		/// factor 0.4 becomes −4.8. A damped spring then pulls the camera toward that point, using
		/// a semi-implicit Euler step with the new velocity moving the position.
		/// </summary>
		public Matrix GetViewMatrix(double time, float dT)
		{
			Vector3 velocity = chassis.OdeBody.Velocity;
			// Only horizontal velocity is used to push the look-at point ahead, so jumps and drops
			// do not tip the view.
			velocity.Y = 0;

			Vector3 targetPos = cameraDefaultTranslate;
			targetPos.Z *= 1 - (velocityRelative * cameraFovVelocity);
			targetPos.TransformCoordinate(chassis.OdeBody.Rotation);
			targetPos += Translate;

			// диф. ур. затухающих свободных колебаний
			Vector3 delta = targetPos - cameraPosition;
			Vector3 a = delta*cameraSpring - cameraVelocity*cameraSmother;

			// исменяем скорость и позицию камеры
			cameraVelocity += a*cameraInvMass*dT;
			cameraPosition += cameraVelocity*dT;

			if (location == "C" && cameraPosition.Z > 9f)
			{
				cameraPosition.Z = 9f;
			}

			// get direction
			Vector3 dir = targetDefaultTranslate;
			dir.TransformCoordinate(Rotation);
			// The look-at point leads the car by its horizontal velocity times targetVelocity.
			dir += Translate + velocity * targetVelocity;

			Vector3 up = new Vector3(0, 1, 0);
			// The up vector is rolled about Z by the front-left steering angle times the
			// coefficient, so the view banks into turns.
			up.TransformCoordinate(Matrix.RotationZ(frontLeftAxel.Angle1 * prependicularCeofficient) * Rotation);

			return Matrix.LookAtLH(cameraPosition, dir, up);
		}

		/// <summary>
		/// The field of view grows with the square of relative speed. For example, v = 0.5 adds a
		/// quarter of cameraFovVelocity. The aspect ratio is fixed at 1, and the clip range is 0.1
		/// to 500.
		/// </summary>
		public Matrix GetProjMatrix(double time, float dT)
		{
			// fov
			return Matrix.PerspectiveFovLH(cameraFov + cameraFovVelocity * velocityRelative * velocityRelative, 1f, 0.1f, 500f);
		}

		#endregion
	}
}

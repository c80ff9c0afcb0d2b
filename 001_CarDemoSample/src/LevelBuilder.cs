using System.Collections;					//ArrayList
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Engine;

namespace CarDemoSample
{
	/// <summary>
	/// What LogicRace and LogicTrening build alike from a level file: its models, the start and
	/// midpoint lines, the computer cars' path and the HUD texts. The names of what it adds go into
	/// the logic's own lists, which the logic's Dispose walks.
	/// </summary>
	internal class LevelBuilder
	{
		#region Private&Protected Members
		private XmlConfig config;
		private ArrayList objects2D;
		private ArrayList objects3D;
		#endregion

		#region Construktoro(s)
		public LevelBuilder(XmlConfig config, ArrayList objects2D, ArrayList objects3D)
		{
			this.config			= config;
			this.objects2D		= objects2D;
			this.objects3D		= objects3D;
		}
		#endregion

		#region CarSpecFile
		public static string CarSpecFile(string carNumber)
		{
			return "data\\Cars\\Car" + carNumber + "\\car.xml";
		}
		#endregion
		#region AddObject3D
		public void AddObject3D(Object3D obj)
		{
			GameWorld.Instance().AddRootObject(obj);
			objects3D.Add(obj.Name);
		}
		#endregion
		#region CreateModels
		/// <summary>
		/// The level's models; those that collide get a static triangle mesh.
		/// </summary>
		public void CreateModels()
		{
			for (int i = 1; i <= config.GetNumNodes("/level/model"); i++)
			{
				string node			= "/level/model[" + i + "]/";
				PhysicalModel model	= new PhysicalModel(config.GetString(node + "name"), config.Folder + "\\" + config.GetString(node + "mesh"));
				if (config.GetInt(node + "collide") != 0)
				{
					model.CreatePhysicalMesh(1f, false);
				}
				AddObject3D(model);
			}
		}
		#endregion
		#region CreateLine
		/// <summary>
		/// A line across the track from the level's node of that name; it stops nothing, but
		/// NearCallback tells it of every touch before it tests the collide bits.
		/// </summary>
		public PhysicalModel CreateLine(string name)
		{
			string node			= "/level/" + name + "/";
			PhysicalModel line	= new PhysicalModel(name);
			line.CreatePhysicalBox(1f, config.GetFloat(node + "width"), config.GetFloat(node + "height"), config.GetFloat(node + "depth"), false);
			line.Translate		= new Vector3(config.GetFloat(node + "x"), config.GetFloat(node + "y"), config.GetFloat(node + "z"));
			line.CollideBits	= 0;
			AddObject3D(line);
			return line;
		}
		#endregion
		#region ReadTrackPoints
		/// <summary>
		/// Opponent 1's path: [i,0] each point, [i,1] the unit direction from it toward the next,
		/// for the wrong-way test.
		/// </summary>
		public Vector3[,] ReadTrackPoints()
		{
			XmlConfig path		= new XmlConfig(config.Folder + "\\" + config.GetString("/level/opponent[1]/track"));
			int points			= path.GetNumNodes("/track/point");
			Vector3[,] trackPoints	= new Vector3[points, 2];
			for (int i = 0; i < points; i++)
			{
				trackPoints[i,0]	= new Vector3(path.GetFloat("/track/point[" + (i + 1) + "]/x"), config.GetFloat("/level/car/y"), path.GetFloat("/track/point[" + (i + 1) + "]/z"));
			}
			for (int i = 0; i < points; i++)
			{
				trackPoints[i,1]	= Vector3.Normalize(trackPoints[(i + 1) % points, 0] - trackPoints[i,0]);
			}
			return trackPoints;
		}
		#endregion
		#region CreateText
		/// <summary>
		/// A description is a root text that the logic's ScreenSizeChanged places; a value is the
		/// child drawn beside its description.
		/// </summary>
		public Text2D CreateText(string name, string text, int fontSize, Object2D description)
		{
			Text2D text2D		= new Text2D(name, text, "Impact", fontSize, 0, FontWeight.Normal);
			if (description == null)
			{
				GameWorld.Instance().AddObject2D(text2D);
				objects2D.Add(name);
			}
			else
			{
				text2D.Position	= new Point(120, -12);
				description.AddChild(text2D);
			}
			return text2D;
		}
		#endregion
		#region CreateWrongWay
		/// <summary>
		/// The wrong-way warning across the screen, hidden until the logic fades it in.
		/// </summary>
		public Text2D CreateWrongWay(string name, string text)
		{
			Text2D wrongWay		= CreateText(name, text, 60, null);
			wrongWay.Format		= DrawTextFormat.Center;
			wrongWay.Position	= new Point(0, ResourceCenter.Instance().ScreenSize.Height / 3);
			wrongWay.Size		= new Size(ResourceCenter.Instance().ScreenSize.Width, 80);
			wrongWay.Color		= Color.FromArgb(0, 255, 255, 255);
			return wrongWay;
		}
		#endregion
	}
}

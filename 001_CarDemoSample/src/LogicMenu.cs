/*
 * Shows an animated menu background. Create mutes sound effects, puts a background image and a
 * camera into the shared GameWorld, then sets the target effect volume from the saved sound
 * option. Update slides the oversized image along a slow sine and cosine path. Dispose detaches
 * the camera and removes the image by the name it was added under.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CarDemoSample
{
  public class LogicMenu : Engine.Logic
  {
    private Engine.XmlConfig config;
    private Engine.Camera camera;
    private Engine.Graph2D bacgroundPlane;
    private ArrayList objects = new ArrayList();

    public LogicMenu()
    {
    }

    public void Create(string levelFile)
    {
      Engine.GameWorld world = Engine.GameWorld.Instance();
      world.SoundEffectsVolume = world.SoundEffectsDestVolume = 0f;

      bacgroundPlane = new Engine.Graph2D("_menu_tlo", "data\\gui\\background.jpg");
      world.AddObject2D(bacgroundPlane);

      camera = new Engine.Camera("menu_camera");
      world.CurrentCamera = camera;
      world.AddRootObject(camera);

      // Only the destination volume is set here, so the current volume keeps the zero given above;
      // an option value of 7 gives a target of 0.7.
      world.SoundEffectsDestVolume = CarDemo.GameOptions.GetInt("/options/sound") * 0.1f;
      world.IsPause = false;
    }

    public override void Dispose()
    {
      Engine.GameWorld.Instance().CurrentCamera = null;
      bacgroundPlane.Dispose();
      Engine.GameWorld.Instance().RemoveObject2D("_menu_tlo");
    }

    public override void Update(double time, float dT)
    {
      // Sin and cos stay within -1 to 1, so x runs from -3000 to 0 and y from -1200 to 0, and the
      // 4096x2048 image always starts at or left of and above the screen origin; at time 0, x is
      // -1500 and y is 0.
      int x = (int)(Math.Sin(time * 0.4) * 1500d) - 1500;
      int y = (int)(Math.Cos(time * 0.5) * 600d) - 600;
      bacgroundPlane.DstRect = new Rectangle(x, y, 4096, 2048);
    }

    public override void Input(double time, float dT)
    {
    }

    public override void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp)
    {
    }

    public override IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
    {
      return IntPtr.Zero;
    }
  }
}

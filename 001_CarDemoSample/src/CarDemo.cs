/*
 * Hosts the game inside the DirectX sample framework, acting as both its per-frame callback and
 * its device-creation filter, and passes device lifecycle events, frame updates, window messages
 * and key presses on to the GameWorld singleton. Main builds the framework, registers the
 * handlers, creates the window and a 1024x768 device, initializes ResourceCenter and GameWorld
 * with the window handle, and then calls InitializeApplication before entering the main loop.
 * InitializeApplication loads three XML configs, registers the named 2D menu planes and shows a
 * "loading" plane whose Activated handler starts the music, installs menu logic and shows the main
 * menu. Static properties expose the configs, the music buffer and the shader effect to other
 * code, and OnFrameRender depends on CurrentEffect having been set by InitializeApplication.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using CarDemoSample;
using Engine;

namespace CarDemoSample
{
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// The main game object.
    /// </summary>
    public class CarDemo : IFrameworkCallback, IDeviceCreation
    {
        const int ToggleFullscreen = 1;
        const int ToggleReference = 3;
        const int ChangeDevice = 4;

        /// <summary>
        /// Framework passed in through the constructor; it is used for the reference-device warning
        /// and handed to PlaneExit.
        /// </summary>
        private Framework sampleFramework = null;
        /// <summary>
        /// Engine components
        /// </summary>
        GameWorld world = GameWorld.Instance();
        /// <summary>
        /// Chooses the menu texture in InitializeApplication: ralnemex_demo.dds when true,
        /// ralnemex.dds otherwise.
        /// </summary>
        public static bool isDemo = true; 
        /// <summary>
        /// Эффекты игрового мира
        /// </summary>
        static Effect currentEffect = null;
        
        /// <summary>
        /// Музыка, звуки и т.п.
        /// </summary>
        static SecondaryBuffer musicBackground = null;

        /// <summary>
        /// Current Music
        /// </summary>
        public static SecondaryBuffer MusicBackground
        {
            get { return musicBackground; }
            set { musicBackground = value; }
        }

        /// <summary>
        /// The three configs are filled by InitializeApplication from the data folder. They are
        /// static so other classes can read them through the properties below.
        /// </summary>
        static private XmlConfig gameDefinition;
        static private XmlConfig gameOptions;
        static private XmlConfig localStrings;
        /// <summary>
        /// Game Definition
        /// </summary>
        static public XmlConfig GameDefinition
        {
            get { return gameDefinition; }
            set { gameDefinition = value; }
        }
        /// <summary>
        /// Game Options
        /// </summary>
        static public XmlConfig GameOptions
        {
            get { return gameOptions; }
            set { gameOptions = value; }
        }
        /// <summary>
        /// Localized strings
        /// </summary>
        static public XmlConfig Loc
        {
            get { return localStrings; }
            set { localStrings = value; }
        }

        /// <summary>
        /// OnFrameRender calls Begin on this without a null check, so it must be assigned before
        /// the first rendered frame.
        /// </summary>
        static public Effect CurrentEffect
        {
            get { return currentEffect; }
            set { currentEffect = value; }
        }

        bool isHelpShowing = false;


        /// <summary>
        /// Constructor.
        /// </summary>
        public CarDemo(Framework f)
        {
            this.sampleFramework = f;
        }

        #region IDeviceCreation Members

        /// <summary>
        /// Called during device initialization, this code checks the device for some 
        /// minimum set of capabilities
        /// </summary>
        public bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat,
                                       bool windowed)
        {
            // Rejects any adapter and back-buffer format pair for which textures of the
            // back-buffer format cannot be used with post-pixel-shader blending. The framework
            // then skips that device combination.
            if (false == Manager.CheckDeviceFormat(caps.AdapterOrdinal, caps.DeviceType,
                                                    adapterFormat,
                                                    Usage.QueryPostPixelShaderBlending, ResourceType.Textures, backBufferFormat))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This callback function can be used to change the device settings before a 
        /// device is created.
        /// </summary>
        public void ModifyDeviceSettings(DeviceSettings settings, Caps caps)
        {
            // This code checks for HT&L support, and sets it if available.
            if (!caps.DeviceCaps.SupportsHardwareTransformAndLight || caps.VertexShaderVersion < new Version(1, 1))
            {
                // Falls back to software vertex processing when hardware T&L is missing or vertex
                // shaders are below 1.1. For example, a card with T&L but only vertex shader 1.0
                // still gets software processing.
                settings.BehaviorFlags = CreateFlags.SoftwareVertexProcessing;
            }
            else
            {
                settings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;
            }

            // A pure device is requested only on top of hardware vertex processing, never with the
            // software fallback.
            if (caps.DeviceCaps.SupportsPureDevice && (settings.BehaviorFlags & CreateFlags.HardwareVertexProcessing) != 0)
            {
                settings.BehaviorFlags |= CreateFlags.PureDevice;
            }

            // Only warns the user about the slow reference rasterizer; the settings are left
            // unchanged.
            if (settings.DeviceType == DeviceType.Reference)
            {
                Utility.DisplaySwitchingToRefWarning(sampleFramework, "CarDemo");
            }
        }

        #endregion

        /// <summary>
        /// Called upon creation of the device.  This callback indicates the start of an
        /// event that should be followed by a call to OnDestroyDevice.  The device is provided.
        /// </summary>
        void OnCreateDevice(object sender, DeviceEventArgs e)
        {
            // Device creation is forwarded with the back-buffer description so the world can size
            // its resources.
            world.OnCreateDevice(e.Device, e.BackBufferDescription);
        }

        /// <summary>
        /// Called upon resizing of the device.  This callback indicates the start of an
        /// event that should be followed by a call to OnLostDevice.  The device is provided.
        /// </summary>
        void OnResetDevice(object sender, DeviceEventArgs e)
        {
            // Reset pairs with OnLostDevice; the world re-creates what it released when the device
            // was lost.
            world.OnResetDevice(e.Device, e.BackBufferDescription);
        }

        /// <summary>
        /// Called upon device lost.  This is the reciprocal call for a preceding call to OnResetDevice
        /// </summary>
        void OnLostDevice(object sender, EventArgs e)
        {
            world.OnLostDevice();
        }

        /// <summary>
        /// Called upon destruction of a device. This is the reciprocal call for a preceding
        /// call to OnCreateDevice.
        /// </summary>
        void OnDestroyDevice(object sender, EventArgs e)
        {
            // Raised from the framework's Disposing event in Main, so it runs when the using block
            // ends.
            world.OnDestroyDevice();
        }

        /// <summary>
        /// Called once per frame, the call is the entry point for animating
        /// the scene. This event should contain any code which must run once per frame.
        /// </summary>
        public void OnFrameMove(Device device, double appTime, float elapsedTime)
        {
            // Simulation advances here, before OnFrameRender uses the same time values to build
            // the camera matrices.
            world.Update(appTime, elapsedTime);
        }

        /// <summary>
        /// Called once per frame, the call is the entry point for 3d rendering.
        /// </summary>
        public void OnFrameRender(Device device, double appTime, float elapsedTime)
        {
            // Tracks whether BeginScene succeeded, so the finally block calls EndScene only for a
            // scene that was actually begun.
            bool beganScene = false;

            // Clear the render target and the zbuffer 
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, 0, 1.0f, 0);

            try
            {
                // Render the scene
                device.BeginScene();
                beganScene = true;

                // устанавливаем камеру
                device.Transform.View = Engine.GameWorld.Instance().GetViewMatrix(appTime, elapsedTime);

                // перспективная проекция
                device.Transform.Projection = Engine.GameWorld.Instance().GetProjMatrix(appTime, elapsedTime);

                // Pass 0 draws solid geometry before transparent objects. Render takes a bit mask:
                // 1 shifted by the RENDER_TYPE value picks a single category.
                CurrentEffect.Begin(0);
                CurrentEffect.BeginPass(0);
                world.Render(1 << (int)RENDER_TYPE.SOLID);
                CurrentEffect.EndPass();

                // Pass 1 draws transparent objects together with the RenderDachy geometry, after
                // all solid objects.
                CurrentEffect.BeginPass(1);
                world.Render(1 << (int)RENDER_TYPE.TRANSPARENCY);
                world.RenderDachy(1 << (int)RENDER_TYPE.TRANSPARENCY);
                CurrentEffect.EndPass();

                // Shadows get their own pass 2, drawn after both solid and transparent geometry.
                CurrentEffect.BeginPass(2);
                world.Render(1 << (int)RENDER_TYPE.SHADOW);
                CurrentEffect.EndPass();

                // The 2D overlay reuses pass 1 and is drawn last, so it appears over the 3D scene.
                // End closes the effect after all four passes; if a pass throws, End is skipped
                // but EndScene still runs.
                CurrentEffect.BeginPass(1);
                world.Render2D(0);
                CurrentEffect.EndPass();
                CurrentEffect.End();
            }
            finally
            {
                // End the scene
                if (beganScene)
                    device.EndScene();
            }
        }

        /// <summary>
        /// React to key events
        /// </summary>
        void OnKeyEvent(object sender, System.Windows.Forms.KeyEventArgs e)

        {
            
            // Every key goes to the world first, whatever it is; the switch below only adds Escape
            // and F1 handling on top.
            GameWorld.Instance().OnKeyEvent(e.KeyCode, true, false);
            
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    {
                        // During a race Escape targets the race pause menu; under any other logic
                        // it targets the main menu.
                        Plane2D plane;
                        if (GameWorld.Instance().CurrentLogic is LogicRace)
                        {
                            plane = GameWorld.Instance().GetObject2D("plane_racemenu") as Plane2D;
                        }
                        else
                        {
                            plane = GameWorld.Instance().GetObject2D("plane_menu") as Plane2D;
                        }

                        // Escape acts only while each listed plane is in OffStatus. plane_racemenu
                        // is not in the list, so it can be toggled during a race as long as the
                        // other planes are off.
                        if (plane != null &&
                            (GameWorld.Instance().GetObject2D("plane_menu") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_exit") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_help") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_gameover") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_credits") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_options") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_car") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_track_A") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_track_B") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_track_C") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_track_D") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_location") as Plane2D).Status == Plane2D.OffStatus
                            && (GameWorld.Instance().GetObject2D("plane_summary") as Plane2D).Status == Plane2D.OffStatus)
                        {
                            // Opening the menu also shows the hardware cursor so the player can
                            // click menu items.
                            if (plane.Status == Plane2D.OffStatus)
                            {
                                plane.Show();
                                ResourceCenter.Instance().Device.ShowCursor(true);
                            }
                            // Closing the menu clears the world pause flag and hides the cursor
                            // again.
                            if (plane.Status == Plane2D.OnStatus)
                            {
                                plane.Hide();
                                GameWorld.Instance().IsPause = false;
                                ResourceCenter.Instance().Device.ShowCursor(false);
                            }
                        }
                    }
                    break;

                case Keys.F1:
                    // Each F1 press flips the help flag.
                    isHelpShowing = !isHelpShowing;
                    break;
                
            }
            
        }

        /// <summary>
        /// React to Messages in the Windows Message Pump
        /// </summary>
        public IntPtr OnMsgProc(IntPtr hWnd, NativeMethods.WindowMessage msg,
                                IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
        {

            // The message id is cast to uint for the world, which may set noFurtherProcessing to
            // stop default handling. Zero is returned whatever the world does.
            world.OnMsgProc(hWnd, (uint)msg, wParam, lParam, ref noFurtherProcessing);

            return IntPtr.Zero;
        }

        /// <summary>
        /// Initialize variables unrelated to Direct3D
        /// </summary>
        public void InitializeApplication()
        {
           
            //Файл определений игры.
            GameDefinition = new XmlConfig("data" + '\\' + "game.xml");

            
            //Опции игры
            GameOptions = new XmlConfig("data" + '\\' + "options.xml");
            // Assigns the backing field directly; the result is the same as setting Loc.
            localStrings = new XmlConfig("data" + '\\' + "loc.xml");

            //План меню
            Plane2D plane = new PlaneMenu("plane_menu", isDemo ? "data" + '\\' + "gui" + '\\' +"ralnemex_demo.dds" : "data" + '\\' + "gui" + '\\' +"ralnemex.dds" );
            // Each plane gets an alpha fade with a scroll direction. Menu-style planes scroll
            // vertically and selection planes scroll horizontally, and each plane gets its own
            // SoundEffect loaded from the same planein.wav.
            plane.Effect = Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            // Planes are registered under their names. OnKeyEvent and the loading handler later
            // look them up with GetObject2D by those exact strings.
            world.AddObject2D(plane);

            //PlaneLocation
            plane = new PlaneLocation("plane_location", "data" + '\\' + "gui" + '\\' +"aluminium.dds");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.HorizontalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            //Машины и треки.
            //Tracks
            plane = new PlaneTrack("plane_track_A", "data" + '\\' + "gui" + '\\' +"aluminium.dds", "A");
            // The four track planes differ only in name and in the track letter passed to
            // PlaneTrack.
            plane.Effect = Plane2D.AlphaEffect | Plane2D.HorizontalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            plane = new PlaneTrack("plane_track_B", "data" + '\\' + "gui" + '\\' +"aluminium.dds", "B");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.HorizontalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            plane = new PlaneTrack("plane_track_C", "data" + '\\' + "gui" + '\\' +"aluminium.dds", "C");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.HorizontalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            plane = new PlaneTrack("plane_track_D", "data" + '\\' + "gui" + '\\' +"aluminium.dds", "D");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.HorizontalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            //Cars
            plane = new PlaneCar("plane_car", "data" + '\\' + "gui" + '\\' +"aluminium.dds");
            // The car selection plane uses the same horizontal scroll as the track planes.
            plane.Effect = Plane2D.AlphaEffect | Plane2D.HorizontalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' + "planein.wav");
            world.AddObject2D(plane);



            //PlaneOptions
            plane = new PlaneOptions("plane_options", "data" + '\\' + "gui" + '\\' +"aluminium.dds");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            
            //План help
            plane = new PlaneHelp("plane_help", "data" + '\\' + "gui" + '\\' + "aluminium.dds");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            //План gameover
            plane = new PlaneGameOver("plane_gameover","data" + '\\' + "gui" + '\\' + "aluminium.dds");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            //Plane Credits
            plane = new PlaneCredits("plane_credits", "data" + '\\' + "gui" + '\\' + "aluminium.dds");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' + "planein.wav");
            world.AddObject2D(plane);

            //План Summary
            plane = new PlaneSummary("plane_summary","data" + '\\' + "gui" + '\\' + "aluminium.dds");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            //План меню паузы
            plane = new PlaneRaceMenu("plane_racemenu", "data" + '\\' + "gui" + '\\' + "aluminium.dds");
            plane.Effect = Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' + "planein.wav");
            world.AddObject2D(plane);

            //PlaneExit
            plane = new PlaneExit(sampleFramework, "plane_exit", "data" + '\\' + "gui" + '\\' +"aluminium.dds" );
            // PlaneExit is the only plane that receives the framework instance.
            plane.Effect = Plane2D.AlphaEffect | Plane2D.VerticalScrollEffect;
            plane.SoundIn = new SoundEffect("data" + '\\' + "sound" + '\\' +"planein.wav");
            world.AddObject2D(plane);

            //Planoid
            plane = new Plane2D("loading", "data" + '\\' + "gui" + '\\' +"loading.bmp");
            // The loading plane has no entry sound and is shown right away, unlike the other
            // planes, which stay hidden until needed.
            plane.Effect = Plane2D.AlphaEffect | Plane2D.HorizontalScrollEffect;
            world.AddObject2D(plane);
            plane.Show();

            
            // The handler starts the game proper; it unsubscribes itself, so it runs once.
            plane.Activated += new EventHandler(LoadingActivatedEventHandler);


            //Музыка фоновая
            musicBackground = new SecondaryBuffer("data" + '\\' + "sound" + '\\' + "background.wav", ResourceCenter.Instance().DirectSoundDevice);

            //эффекты игрового мира
            EffectID currentEffectId = ResourceCenter.Instance().CreateEffect("default.fx", null, null, ShaderFlags.NotCloneable, null);
            // The effect is created through ResourceCenter and looked up by its returned id. This
            // needs ResourceCenter.Init to have run, which Main does before calling
            // InitializeApplication.
            CurrentEffect = ResourceCenter.Instance().GetEffect(currentEffectId);
        }


        /// <summary>
        /// Runs when the loading plane raises Activated. It starts the music, sets sound levels,
        /// installs menu logic and swaps the loading plane for the main menu.
        /// </summary>
        void LoadingActivatedEventHandler(object sender, EventArgs e)
        {
            if (null != musicBackground)
            {
                // DirectSound volume is in hundredths of a decibel, with 0 as full volume. The
                // option is scaled by 0.1: music 10 gives 0, music 5 gives -2500, and music 0
                // gives -5000. The buffer then loops.
                musicBackground.Volume = (int)(-5000 * (1.0f - GameOptions.GetInt("/options/music") * 0.1f));
                musicBackground.Play(0, BufferPlayFlags.Looping);
            }

            // Effects volume starts at 0, and the world's destination volume is set from the sound
            // option, so sound 7 gives 0.7.
            Engine.SoundEffect.GlobalVolume = 0.0f;
            GameWorld.Instance().SoundEffectsDestVolume = GameOptions.GetInt("/options/sound") * 0.1f;

            LogicMenu logicMenu = new LogicMenu();
            logicMenu.Create("data" + '\\' + "LocationA" + '\\' + "Level0.xml");
            // Menu logic loads Level0.xml from LocationA and then becomes the world's current
            // logic. Afterwards the handler detaches itself, hides the loading plane and shows
            // plane_menu.
            GameWorld.Instance().CurrentLogic = logicMenu;


            ((Engine.Plane2D)GameWorld.Instance().GetObject2D("loading")).Activated -= LoadingActivatedEventHandler;
            ((Engine.Plane2D)GameWorld.Instance().GetObject2D("loading")).Hide();
            ((Engine.Plane2D)GameWorld.Instance().GetObject2D("plane_menu")).Show();
        }

        /// <summary>
        /// Entry point to the program. Initializes everything and starts the Main loop().
        /// </summary>
        static int Main()
        {

            // Enable visual styles
            Application.EnableVisualStyles();

            // Disposing the framework at the end of the using block raises Disposing, which
            // reaches OnDestroyDevice.
            using (Framework sample = new Framework())
            {
                // Create the sample object
                CarDemo car = new CarDemo(sample);

                // Register event handlers
                sample.Disposing += car.OnDestroyDevice;
                // Lost, created and reset events are wired up before CreateDevice, so the very
                // first device creation already reaches the world.
                sample.DeviceLost += car.OnLostDevice;
                sample.DeviceCreated += car.OnCreateDevice;
                sample.DeviceReset += car.OnResetDevice;

                // Window messages go through OnMsgProc to the world.
                sample.SetWndProcCallback(car.OnMsgProc);

                // Registers this object for OnFrameMove and OnFrameRender.
                sample.SetCallbackInterface(car);

                // Any exception during startup or the main loop ends the program through the catch
                // below.
                try
                {
                    // Startup sequence
                    sample.Initialize(false, false, false);
                    // The window must exist before KeyDown can be hooked and before its handle is
                    // passed to the engine.
                    sample.CreateWindow("Cart Mania");
                    sample.Window.KeyDown += car.OnKeyEvent;
                    
                    // Asks for a 1024x768 device on adapter 0, passing this object as the
                    // IDeviceCreation filter.
                    sample.CreateDevice(0, false, 1024, 768, car);

                    // Initialize Engine
                    ResourceCenter.Instance().Init(sample.Window.Handle);
                    // Both engine singletons are initialized after the device exists and before
                    // InitializeApplication, which uses ResourceCenter's sound device and effect
                    // creation.
                    GameWorld.Instance().Init(sample.Window.Handle);

                    // Initialize the sample framework-independent data
                    car.InitializeApplication();

                    //Enable address clamping to TextBox2D will work correctly
                    ResourceCenter.Instance().Device.SamplerState[0].AddressU = TextureAddress.Clamp;
                    // Clamps both texture axes on sampler 0 so TextBox2D does not sample wrapped
                    // texels at its edges.
                    ResourceCenter.Instance().Device.SamplerState[0].AddressV = TextureAddress.Clamp;

                    //Create cursor
                    Cursor cursor = Cursor.Current;
                    // Falls back to the default cursor when no current cursor is set.
                    if (cursor == null)
                        cursor = Cursors.Default;
                    // The cursor is handed to the Direct3D device; OnKeyEvent later shows and
                    // hides it through the same device.
                    ResourceCenter.Instance().Device.SetCursor(cursor, false);
                
                    // Start rendering and message processing
                    sample.MainLoop();
                }
                catch
                {
                    // Error messages are already handled, just quit the application
                    return sample.ExitCode == 0 ? 1 : sample.ExitCode;
                }

                // Normal exit returns the framework's exit code. The catch above maps a zero code
                // to 1, so a failure is never reported as success.
                return sample.ExitCode;
            }
        }
    }
}

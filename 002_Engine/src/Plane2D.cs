using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Windows.Forms;

namespace Engine
{
    /// <summary>
    /// Plane object can use special visual effects, that include:
    /// (1) The entering effect which can make the visibility from Off to On gradually.
    /// (2) The leaving effect which can make the visibility from On to Off gradually.
    /// Effect types are fade in, fade out, horizontal scroll, vertical scoll and rotation.
    /// When using entering or leaving effect, the plane should invoke Show or Hide method into working, also the object 
    /// can play a sound when the effect starts.
    /// </summary>
    public class Plane2D : Graph2D, IDynamic, IInputable
    {
        /// Plane statuses
        public static int OffStatus = 0; // Invisible status
        public static int InStatus = 1; // Entering status
        public static int OnStatus = 2; // Visible status
        public static int OutStatus = 3; // Leaving status

        /// Plane effects
        public static uint NormalEffect = 0x0001;
        public static uint AlphaEffect = 0x0002;
        public static uint HorizontalScrollEffect = 0x0004;
        public static uint VerticalScrollEffect = 0x0008;
        public static uint RotateEffect = 0x0010;

        /// <summary>
        /// A combination of the effect flags.
        /// </summary>
        private uint effect; // Current screen effect 
        private float effectTime; // Timer when effect is activated

        private float speed; // Speed of screen effect

        /// <summary>
        /// One of OffStatus, InStatus, OnStatus or OutStatus.
        /// </summary>
        private int status; // Window status

        private SoundEffect soundIn;
        private SoundEffect soundOut;

        public event EventHandler Activating;

        public event EventHandler Activated;

        public event EventHandler Deactivated;

        public SoundEffect SoundIn
        {
            get { return soundIn; }
            set { soundIn = value; }
        }

        public SoundEffect SoundOut
        {
            get { return soundOut; }
            set { soundOut = value; }
        }

        public virtual uint Effect
        {
            get { return effect; }
            set { effect = value; }
        }

        public virtual int Status
        {
            get { return status; }
            // Every assignment re-applies visibility and input and raises the matching event, even
            // when the value is unchanged.
            set
            {
                // Sets status
                status = value;

                // Sets visibility and active input by status
                if (status == OffStatus)
                {
                    // When in off status, no user-input dialog is performed
                    Visible = false;
                    // An off panel neither draws nor takes input. Any other status, including the
                    // leaving one, does both.
                    ActiveInput = false;
                }
                else
                {
                    // When not in off status, user-input dialog can be performed
                    Visible = true;
                    ActiveInput = true;
                }

                // Calls event handlers
                if (value == InStatus && Activating != null)
                {
                    // Entering now
                    Activating(this, EventArgs.Empty);
                }

                if (value == OnStatus && Activated != null)
                {
                    // Has appeared
                    Activated(this, EventArgs.Empty);
                }

                if (value == OffStatus && Deactivated != null)
                {
                    // Has disapppeared
                    Deactivated(this, EventArgs.Empty);
                }
            }
        }

        public virtual float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public virtual Point DstPosition
        {
            get
            {
                // Integer centring: an 800-wide screen with a 300-wide panel gives X = 250.
                return new Point((ResourceCenter.Instance().ScreenSize.Width - DstRect.Width) / 2, (ResourceCenter.Instance().ScreenSize.Height - DstRect.Height) / 2);
            }
        }

        public Plane2D(string name, string textureFile)
            : base(name, textureFile)
        {
            // Initializes plane effect and status
            Status = OffStatus;
            Effect = NormalEffect;
            Speed = 3.0f;
        }

        /// <summary>
        /// Shows plane with effect.
        /// </summary>
        public virtual void Show()
        {
            effectTime = 0f;
            Status = InStatus;
            // A zero-time update right away puts the panel in its first effect frame (such as zero
            // alpha or off-screen) before it is drawn. With NormalEffect alone it goes straight to
            // On here.
            this.Update(0d, 0f);

            if (SoundIn != null)
            {
                SoundIn.Play();
            }
        }

        /// <summary>
        /// Hides plane with special effect.
        /// </summary>
        public virtual void Hide()
        {
            effectTime = 0f;
            // Unlike Show, this waits for the next Update to apply the first frame.
            Status = OutStatus;

            if (SoundOut != null)
            {
                SoundOut.Play();
            }
        }

        private void UpdateNormalEffect(double time, float dT)
        {
            // In+time->On,Out+time->Off
            if (Status == InStatus)
            {
                Status = OnStatus;
            }
            if (Status == OutStatus)
            {
                Status = OffStatus;
            }
        }

        /// <summary>
        /// Every effect ends once effectTime*Speed passes PI/2. At the default Speed of 3 that
        /// takes about 0.52 seconds.
        /// </summary>
        private void UpdateAlphaEffect(double time, float dT)
        {
            if (Status == InStatus)
            {
                // Fades in
                Color = Color.FromArgb((int)Math.Min(255, 255.0 * Math.Sin(effectTime * Speed)), Color.R, Color.G, Color.B);

                if (effectTime * Speed > 0.5 * Math.PI)
                {
                    // Already appear
                    Status = OnStatus;
                }
            }
            // This is checked after the entering branch, but once that branch sets On, this test
            // fails, so one call never runs both.
            if (Status == OutStatus)
            {
                // Fades out
                Color = Color.FromArgb((int)Math.Max(0, 255.0 * Math.Cos(effectTime * Speed)), Color.R, Color.G, Color.B);

                if (effectTime * Speed > 0.5 * Math.PI)
                {
                    // Already disappear
                    Status = OffStatus;
                }
            }
        }

        private void UpdateRotateEffect(double time, float dT)
        {
            // Plane is rotated around center point
            RotationPoint = new Point(DstRect.Width / 2, DstRect.Height / 2);
            if (Status == InStatus)
            {
                // Angle = -PI~0
                Angle = -(float)Math.PI + (float)(Math.PI * Math.Sin(effectTime * Speed));
                if (effectTime * Speed > 0.5 * Math.PI)
                {
                    // Already appear
                    Status = OnStatus;
                }
            }
            if (Status == OutStatus)
            {
                // Angle = PI~2PI
                Angle = (float)Math.PI + (float)(Math.PI * Math.Cos((Math.PI) + effectTime * Speed));
                if (effectTime * Speed > 0.5 * Math.PI)
                {
                    // Already disappear
                    Status = OffStatus;
                }
            }
        }

        private void UpdateHorizontalScrollEffect(double time, float dT)
        {
            // Half the screen plus the panel width, so a panel moved this far from its centre
            // position is fully off-screen.
            float maxX = ResourceCenter.Instance().ScreenSize.Width * 0.5f + DstRect.Width;

            if (Status == InStatus)
            {
                // ->left
                Position = new Point((int)(DstPosition.X - maxX - maxX * Math.Cos(0.5 * Math.PI + effectTime * Speed)), DstRect.Y);
                if (effectTime * Speed > 0.5 * Math.PI)
                {
                    // Already appear
                    Status = OnStatus;
                }
            }
            if (Status == OutStatus)
            {
                // left->right
                Position = new Point((int)(DstPosition.X + maxX * (1.0 + Math.Cos(Math.PI + effectTime * Speed))), DstRect.Y);
                if (effectTime * Speed > 0.5 * Math.PI)
                {
                    // Already disappear
                    Status = OffStatus;
                }
            }
        }

        private void UpdateVerticalScrollEffect(double time, float dT)
        {
            // Half the screen plus the panel height, so a panel moved this far from its centre
            // position is fully off-screen.
            float maxY = ResourceCenter.Instance().ScreenSize.Height * 0.5f + DstRect.Height;

            if (Status == InStatus)
            {
                // ->top
                Position = new Point(DstRect.X, (int)(DstPosition.Y - maxY - maxY * Math.Cos(0.5 * Math.PI + effectTime * Speed)));
                if (effectTime * Speed > 0.5 * Math.PI)
                {
                    // Already appear
                    Status = OnStatus;
                }
            }
            if (Status == OutStatus)
            {
                // top->bottom
                Position = new Point(DstRect.X, (int)(DstPosition.Y + maxY * (1.0 + Math.Cos(Math.PI + effectTime * Speed))));
                if (effectTime * Speed > 0.5 * Math.PI)
                {
                    // Already disappear
                    Status = OffStatus;
                }
            }
        }

        // Implements IDynamic
        #region IDynamic members

        public virtual void Update(double time, float dT)
        {
            // Adds to effect time
            effectTime += dT;

            // Automatically updates its position to keep it at screen center
            Position = this.DstPosition;

            // Sets visibility of windows cursor by its name
            if (Status != OffStatus)
            {
                // These named panels hide the cursor while not off. Every other non-off panel
                // shows it.
                if (Name == "loading" || Name == "start_0" || Name == "start_1" || Name == "start_2" || Name == "start_3")
                {
                    ResourceCenter.Instance().Device.ShowCursor(false);
                }
                else
                {
                    ResourceCenter.Instance().Device.ShowCursor(true);
                }
            }

            // Effects only advance while entering or leaving. effectTime still grows meanwhile and
            // is reset by Show or Hide.
            if (Status == OffStatus || Status == OnStatus)
            {
                // Doesn't need to update screen effect
                return;
            }

            // Multiple screen effects
            if ((Effect & NormalEffect) != 0)
            {
                // Normal effect
                this.UpdateNormalEffect(time, dT);
            }
            if ((Effect & AlphaEffect) != 0)
            {
                // Alpha effect
                this.UpdateAlphaEffect(time, dT);
            }
            if ((Effect & HorizontalScrollEffect) != 0)
            {
                // Scroll left/right
                this.UpdateHorizontalScrollEffect(time, dT);
            }
            if ((Effect & VerticalScrollEffect) != 0)
            {
                // Scroll up/down
                this.UpdateVerticalScrollEffect(time, dT);
            }
            if ((Effect & RotateEffect) != 0)
            {
                // Rotation
                this.UpdateRotateEffect(time, dT);
            }
        }

        #endregion

        // Implements IInputable
        #region IInputable members

        bool activeInput;
        public virtual bool ActiveInput
        {
            get { return activeInput; }
            set { activeInput = value; }
        }

        public virtual void Input(double time, float dT)
        {
            // Inputs its children
            foreach (Object2D obj in children.Values)
            {
                IInputable inputable = obj as IInputable;
                if (inputable != null && inputable.ActiveInput)
                {
                    inputable.Input(time, dT);
                }
            }
        }

        public virtual void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp)
        {
            // Handles key event of its children
            foreach (Object2D obj in children.Values)
            {
                IInputable inputable = obj as IInputable;
                if (inputable != null && inputable.ActiveInput)
                {
                    inputable.OnKeyEvent(key, isKeyDown, isKeyUp);
                }
            }
        }

        public virtual IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
        {
            // Handles window messages of its children
            foreach (Object2D obj in children.Values)
            {
                IInputable inputable = obj as IInputable;
                if (inputable != null && inputable.ActiveInput)
                {
                    inputable.OnMsgProc(hWnd, msg, wParam, lParam, ref noFurtherProcessing);
                }
            }
            // Returns zero whatever the children return.
            return IntPtr.Zero;
        }

        #endregion
    }
}

/*
 * Draws a clickable 2D button from a graphic child with four stacked frames and an optional
 * caption child, both sized to the button and placed relative to it. The State setter picks the
 * frame row and the caption color, and plays sounds on some transitions. OnMsgProc hit-tests raw
 * mouse messages and drives State. A press raises Clicked at once, and the button-up message
 * restores the state held before the press.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace Engine
{
	/// <summary>
	/// A button
	/// </summary>
	public class Button2D : Object2D, IInputable
	{
        /// <summary>
        /// Raised on a left-button-down or double-click inside the button, after State becomes
        /// Pressed, not on release.
        /// </summary>
        public event EventHandler Clicked;

		/*
		 * The textureFile for the object parameter is already
		 * a preset to be a 4x1 grid image file, with different
		 * states for a button on each image.
		 */
		public Button2D(string name, string textureFile) :
			base(name)
		{
			// add the graphic + text child
			// create graphic
			if (textureFile != null)
			{
				graph = new Graph2D(name + "__graph", textureFile);
				if (graph != null)
				{
					// Only one of the four stacked frames shows at a time, so a 128x256 graphic
					// rectangle gives a 128x64 button; the Size override also shrinks the graphic
					// to that frame size.
					Size = new Size(graph.DstRect.Width, graph.DstRect.Height / 4);
					AddChild(graph);
				}
			}
			// The caption does not exist yet and the colors are still default, so the caption gets
			// a real color only on a later state change or SetTextColors.
			State = Engine.Util.ButtonState.Normal;

			ActiveInput = true;
		}

		public Button2D(string name, string textureFile,
			string text, string fontName, int fontSize, int width,
			FontWeight weight, bool italic, DrawTextFormat format) :
			this(name, textureFile)
		{
			// create text
			this.text = new Text2D(name + "__text", text, fontName,
				fontSize, width, weight, italic, format);
			if (this.text != null)
			{
				// Matches the single-frame size from the base constructor, or 0x0 when no texture
				// was given.
				this.text.Size = Size;
				AddChild(this.text);
			}
		}

		public Button2D(string name, string textureFile,
			string text, string fontName, int fontSize, int width,
			FontWeight weight) :
			this(name, textureFile, text, fontName, fontSize, width, weight, false, DrawTextFormat.Center |
			DrawTextFormat.VerticalCenter | DrawTextFormat.WordBreak)
		{ }

		public void SetTextColors(Color textColorNormal, Color textColorMouseOver,
			Color textColorPressed, Color textColorDisabled)
		{
			this.textColorNormal = textColorNormal;
			this.textColorDisabled = textColorDisabled;
			this.textColorMouseOver = textColorMouseOver;
			this.textColorPressed = textColorPressed;
			// Reassigning the current state applies the new color at once and also makes lastState
			// equal the current state; while Pressed the setter ignores this, so the colors show
			// on the next change.
			State = State;
		}

		public string Text
		{
			get { return text.Text; }
			set
			{
				if (text != null)
					text.Text = value;
			}
		}

		public SoundEffect SoundClick
		{
			get { return soundClick; }
			set
			{
				soundClick = value;
			}
		}

		public SoundEffect SoundOver
		{
			get { return soundOver; }
			set
			{
				soundOver = value;
			}
		}

		public override Rectangle DstRect
		{
			get
			{
				return base.DstRect;
			}
			set
			{
				// Only the size is forwarded; children keep their own positions because their
				// matrices are built relative to this button's.
				base.DstRect = value;
				if (graph != null)
					graph.Size = value.Size;
				if (text != null)
					text.Size = value.Size;
			}
		}

		public override Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				base.Size = value;
				if (graph != null)
					graph.Size = value;
				if (text != null)
					text.Size = value;
			}
		}

		public Engine.Util.ButtonState State
		{
			get { return state; }
			set
			{
                // Pressed is locked: only LastState leaves it, so pointer moves, Normal or
                // Disabled cannot end a press.
                if ((state == Engine.Util.ButtonState.Pressed) && (value != Engine.Util.ButtonState.LastState))
                    return;
                // LastState restores the saved state without updating lastState: Normal to
                // MouseOver (lastState Normal), then Pressed (lastState MouseOver), then LastState
                // returns to MouseOver.
                if (value == Engine.Util.ButtonState.LastState)
                    state = lastState;
                else
                {
                    lastState = state;
                    state = value;
                }

				// Each state shows one quarter-height row of the texture, Normal 0, MouseOver 1,
				// Pressed 2, Disabled 3; a 256-pixel-high texture gives rows starting at y 0, 64,
				// 128 and 192.
				switch (state)
				{
					case Engine.Util.ButtonState.Normal:
						if (graph != null)
							graph.SrcRect = new Rectangle(
								0, 0,
								graph.TextureID.Width,
								graph.TextureID.Height / 4);
						if (text != null)
							text.Color = textColorNormal;
						break;
					case Engine.Util.ButtonState.MouseOver:
						if (graph != null)
							graph.SrcRect = new Rectangle(
								0, graph.TextureID.Height / 4,
								graph.TextureID.Width,
								graph.TextureID.Height / 4);
						if (text != null)
							text.Color = textColorMouseOver;
						// Plays only when coming from Normal, so repeated hover messages and a
						// return from Pressed stay silent.
						if (SoundOver != null)
                            if (lastState == Engine.Util.ButtonState.Normal)
                                SoundOver.Play();
						break;
					case Engine.Util.ButtonState.Pressed:
						if (graph != null)
							graph.SrcRect = new Rectangle(
								0, (2 * graph.TextureID.Height) / 4,
								graph.TextureID.Width,
								graph.TextureID.Height / 4);
						if (text != null)
							text.Color = textColorPressed;
						if (SoundClick != null)
							SoundClick.Play();
						break;
					case Engine.Util.ButtonState.Disabled:
						if (graph != null)
							graph.SrcRect = new Rectangle(
								0, (3 * graph.TextureID.Height) / 4,
								graph.TextureID.Width,
								graph.TextureID.Height / 4);
						if (text != null)
							text.Color = textColorDisabled;
						break;
				}
			}
		}

		private Engine.Util.ButtonState state;

        private Engine.Util.ButtonState lastState;

		// caption text
		private Text2D text;

		// color of the text caption for each state
		private Color textColorNormal;
		private Color textColorDisabled;
		private Color textColorMouseOver;
		private Color textColorPressed;

		// graphic
		private Graph2D graph;

		// sound effect
		private SoundEffect soundOver;
		private SoundEffect soundClick;

		public bool ActiveInput
		{
			get
			{
				return activeInput;
			}
			set
			{
				activeInput = value;
			}
		}

		private bool activeInput;

		public void Input(double time, float dT)
		{
			// there's nothing to do here!
		}

        public void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp)
		{
			// there's nothing to do here!
		}

        public IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
		{
			if (Visible == false)
				return IntPtr.Zero;

			// Disabled buttons ignore all mouse input, so only code can re-enable them.
			if (State == Engine.Util.ButtonState.Disabled)
				return IntPtr.Zero;

            int x, y;

			switch ((Engine.Util.WM)msg)
			{
				case Engine.Util.WM.MOUSEFIRST:
					// lParam packs x in the low 16 bits and y in the high bits; 0x00C80064 gives x
					// 100, y 200.
					x = lParam.ToInt32() & 0xffff;
					y = lParam.ToInt32() >> 16;
					// Leaving the button requests Normal, which the setter ignores during a press,
					// so dragging out while held keeps Pressed.
					if (IsPointInside(x, y))
					{
						State = Engine.Util.ButtonState.MouseOver;
					}
					else
						State = Engine.Util.ButtonState.Normal;
					break;
				case Engine.Util.WM.LBUTTONDOWN:
				case Engine.Util.WM.LBUTTONDBLCLK:
                    x = lParam.ToInt32() & 0xffff;
					y = lParam.ToInt32() >> 16;
					if (IsPointInside(x, y))
					{
                        // we processed this event, don't process further
                        // another button might be overlayed by a bigger one
                        // and we don't want to process that one just because
                        // we are out of the boundaries of this one
                        noFurtherProcessing = true;
                        State = Engine.Util.ButtonState.Pressed;
						if (Clicked != null)
							Clicked(this, EventArgs.Empty);
					}
					break;
				case Engine.Util.WM.LBUTTONUP:
					// Not hit-tested: releasing anywhere restores the pre-press state, such as
					// MouseOver, which lasts until a move message outside sets Normal.
					if (State == Engine.Util.ButtonState.Pressed)
                        State = Engine.Util.ButtonState.LastState;
					break;
			}
            return IntPtr.Zero;
		}
	}
}

/*
 * Base for game logic driven by GameWorld. It is updated on each unpaused frame, and while
 * ActiveInput is true it receives input, key events and window messages before the world's
 * objects. It also carries a shadow map texture and its ID.
 */
using System;
using System.Windows.Forms;

namespace Engine {
	public abstract class Logic : IDynamic, IInputable, IDisposable {
	
		public abstract void Dispose();
		public abstract void Update(double time, float dT);
		
		Microsoft.DirectX.Direct3D.BaseTexture shadowMap;
		public Microsoft.DirectX.Direct3D.BaseTexture ShadowMap {
			get {
				return shadowMap;
			}
			set {
				shadowMap = value;
			}
		}
		TextureID shadowMapId;
		public TextureID ShadowMapId {
			get {
				return shadowMapId;
			}
			set {
				shadowMapId = value;
			}
		}

		/// <summary>
		/// Defaults to true, so a new logic receives input at once.
		/// </summary>
		bool activeInput = true;
		public bool ActiveInput {
			get { return activeInput; }
			set { activeInput = value; }
		}
		
		public abstract void Input(double time, float dT);
		public abstract void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp);
		public abstract IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing);
		
		protected Logic() {}
	}
}

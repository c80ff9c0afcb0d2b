using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace Engine
{
	/// <summary>
	/// Screen text drawn with a shared font through ResourceCenter's sprite, within its Size.
	/// </summary>
	public class Text2D : Object2D
	{
		private FontID fontID;
		private string text;
		private DrawTextFormat format;

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public DrawTextFormat Format
		{
			get { return format; }
			set { format = value; }
		}

		public Text2D(string name, string text, string fontName, int fontSize, int width,
			FontWeight weight) :
			this(name, text, fontName, fontSize, width, weight, false, DrawTextFormat.Left)
		{
		}

		public Text2D(string name, string text, string fontName, int fontSize, int width,
			FontWeight weight, bool italic, DrawTextFormat format) :
			base(name)
		{
			this.text = text;
			this.format = format;
			fontID = ResourceCenter.Instance().CreateFont(fontSize, width, weight, 1, italic,
				CharacterSet.Default, Precision.Default, FontQuality.Default,
				PitchAndFamily.DefaultPitch | PitchAndFamily.FamilyDoNotCare, fontName);
		}

		public override void Render(Device device, float range, uint materialsType)
		{
			if (!Visible)
				return;

			ResourceCenter.Instance().Sprite.Transform = Matrix;
			// A text given no size is not clipped, so it shows whole from its position.
			ResourceCenter.Instance().GetFont(fontID).DrawText(ResourceCenter.Instance().Sprite, text,
				new Rectangle(0, 0, Size.Width, Size.Height),
				Size.IsEmpty ? format | DrawTextFormat.NoClip : format, Color);

			foreach (Object2D child in children.Values)
			{
				child.Render(device, range, materialsType);
			}
		}

		/// <summary>
		/// Releases this text's font reference and then the children's.
		/// </summary>
		public override void Dispose()
		{
			if (fontID != null)
				ResourceCenter.Instance().DisposeFont(fontID);

			base.Dispose();
		}
	}
}

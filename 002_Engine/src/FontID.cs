/*
 * Reference count for a font description, starting at 1 for the first holder and raised or lowered
 * as holders share or release the font.
 */
using Microsoft.DirectX.Direct3D;

namespace Engine {
	public class FontID {
		int count;
		public int Count {
			get { return count; }
		}
		FontDescription desc;
		public FontDescription Description {
			get { return desc; }
			set { desc = value; }
		}

		public FontID(FontDescription desc) {
			count = 1;
			this.desc = desc;
		}

		public void IncrementCount() {
			count++;
		}


		public void DecrementCount() {
			count--;
		}
	}
}

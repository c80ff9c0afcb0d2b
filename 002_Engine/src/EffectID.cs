/*
 * Reference count for an effect file, starting at 1 for the first holder and raised or lowered as
 * holders share or release it.
 */
namespace Engine {
	public class EffectID {
		int count;
		public int Count {
			get { return count; }
		}
		string effectFile;
		public string EffectFile {
			get { return effectFile; }
			set { effectFile = value; }
		}


		public EffectID(string effectFile) {
			count = 1;
			this.effectFile = effectFile;
		}

		public void IncrementCount() {
			count++;
		}


		public void DecrementCount() {
			count--;
		}
	}
}

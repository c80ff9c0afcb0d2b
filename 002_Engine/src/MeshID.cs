/*
 * Carries a mesh name, five float sizes and one integer, along with a use count that starts at
 * one.
 */
namespace Engine
{
	/// <summary>
	/// Summary description for MeshID.
	/// </summary>
	public class MeshID
	{
		private string name;
		private float size1;
		private float size2;
		private float size3;
		private float size4;
		private float size5;
		private int value1;
		/// <summary>
		/// Use count, set to 1 on creation and changed only by IncrementCount and DecrementCount.
		/// Neither method clamps it, and nothing happens here when it reaches zero.
		/// </summary>
		private int count;

		/// <summary>
		/// Name-only form: all five sizes and Value1 are zero.
		/// </summary>
		public MeshID(string name)
		{
			Init(name, 0, 0, 0, 0, 0, 0);
		}

		/// <summary>
		/// Values are stored as given, with no checks.
		/// </summary>
		public MeshID(string name, float size1, float size2, float size3, float size4, float size5, int value1)
		{
			Init(name, size1, size2, size3, size4, size5, value1);
		}

		private void Init(string name, float size1, float size2, float size3, float size4, float size5, int value1)
		{
			this.name = name;
			this.size1 = size1;
			this.size2 = size2;
			this.size3 = size3;
			this.size4 = size4;
			this.size5 = size5;
			this.value1 = value1;
			count = 1;		
		}

		public void IncrementCount()
		{
			count++;
		}

		public void DecrementCount()
		{
			count--;
		}

		public int Count
		{
			get { return count; }
		}

		public string Name
		{
			get { return name; }
		}

		public float Size1
		{
			get{ return size1; }
		}

		public float Size2
		{
			get{ return size2; }
		}

		public float Size3
		{
			get{ return size3; }
		}

		public float Size4
		{
			get{ return size4; }
		}

		public float Size5
		{
			get{ return size5; }
		}

		public int Value1
		{
			get{ return value1; }
		}
	}
}

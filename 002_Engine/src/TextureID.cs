using Microsoft.DirectX.Direct3D;

namespace Engine
{
	/// <summary>
	/// Key of a shared texture: the file, the image's size and format, and how it was loaded, so
	/// ResourceCenter can load it again after a device reset.
	/// </summary>
	public class TextureID
	{
		private string fileName;
		private int width;
		private int height;
		private int depth;
		private int mipLevels;
		private Usage usage;
		private Format format;
		private Filter filter;
		private Filter mipFilter;
		private int colorKey;
		private Pool pool;
		private ResourceType type;
		/// <summary>
		/// The count starts at 1 for the creator, and each extra user must call IncrementCount.
		/// </summary>
		private int count;

		public TextureID(string fileName, int width, int height, int depth, int mipLevels,
			Usage usage, Format format, Filter filter, Filter mipFilter, int colorKey,
			Pool pool, ResourceType type)
		{
			this.fileName = fileName;
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.mipLevels = mipLevels;
			this.usage = usage;
			this.format = format;
			this.filter = filter;
			this.mipFilter = mipFilter;
			this.colorKey = colorKey;
			this.pool = pool;
			this.type = type;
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

		public int Count { get { return count; } }
		public string FileName { get { return fileName; } }
		public int Width { get { return width; } }
		public int Height { get { return height; } }
		public int Depth { get { return depth; } }
		public int MipLevels { get { return mipLevels; } }
		public Usage Usage { get { return usage; } }
		public Format Format { get { return format; } }
		public Filter Filter { get { return filter; } }
		public Filter MipFilter { get { return mipFilter; } }
		public int ColorKey { get { return colorKey; } }
		public Pool Pool { get { return pool; } }
		public ResourceType Type { get { return type; } }
	}
}

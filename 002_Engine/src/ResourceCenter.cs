/*
 * Keeps one shared set of Direct3D textures, meshes, fonts and effects, plus the sprite and the
 * DirectSound device, and hands them out as ID objects that carry the creation parameters and a
 * user count. Each Create method first scans its cache for an ID with matching parameters and
 * raises its count. Only if none matches does it build the resource on the stored device and add
 * it under a new ID. Each Dispose method lowers the count and frees the resource once it falls to
 * zero. The device callbacks release and rebuild what each device state needs, so they must arrive
 * in order: OnCreateDevice first, OnLostDevice before every reset, OnResetDevice after it, and
 * OnDestroyDevice at the end.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DXDevice = Microsoft.DirectX.Direct3D.Device; 
using DXEffect = Microsoft.DirectX.Direct3D.Effect;

namespace Engine
{
    #region Global Resource Center
    /// <summary>
    /// Global resource manager
    /// Singleton class
    /// Loads and stores game assets 
    /// e.g. Textures, Meshes, Fonts, etc.
    /// </summary>
    public class ResourceCenter: IDeviceDepended, IDisposable
    {
        #region Members

        // let D3DX pick the default filter
        private const Filter DefaultFilter = unchecked((Filter)(-1));

        /// <summary>
        /// Backing delegate for ScreenSizeChanged. The synchronized accessors lock this instance
        /// while handlers are added or removed, and OnResetDevice raises it once screenSize holds
        /// the new back-buffer size.
        /// </summary>
        private EventHandler screenSizeChanged;
        public event EventHandler ScreenSizeChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { screenSizeChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { screenSizeChanged -= value; }
        }
             

        /// <summary>
        /// Set by OnCreateDevice and again by OnResetDevice. Every Create method builds on whatever
        /// device is stored here, so OnCreateDevice must have run before resources are created.
        /// </summary>
        private DXDevice device;
        /// <summary>
        /// Null until Init runs.
        /// </summary>
        private Microsoft.DirectX.DirectSound.Device  directSoundDevice;
        private Size screenSize;
        /// <summary>
        /// Created in OnCreateDevice, reset along with the device, and disposed and set to null in
        /// OnDestroyDevice.
        /// </summary>
        private Sprite sprite;

        public DXDevice Device { get { return device; } }
        public Microsoft.DirectX.DirectSound.Device DirectSoundDevice { get { return directSoundDevice; } }
        public Size ScreenSize { get { return screenSize; } }
        public Sprite Sprite { get { return sprite; } }

        /// <summary>
        /// Each cache maps an ID object to its resource. A key may map to null, as with a 2D
        /// texture whose load failed or a font between OnDestroyDevice and OnCreateDevice. The
        /// constructor arguments are initial capacities only.
        /// </summary>
        private Hashtable textureCache = new Hashtable(128);
        private Hashtable meshCache = new Hashtable(128);
        private Hashtable fontCache = new Hashtable(8);
        private Hashtable effectCache = new Hashtable(8);
        /// <summary>
        /// One generator shared by RandomFloat and RandomInt.
        /// </summary>
        private Random rand = new Random();

        #endregion

        #region Constructor & Singleton

        /// <summary>
        /// Private, so the only instance is the one Instance() creates.
        /// </summary>
        private ResourceCenter()
        {
        }

        /// <summary>
        /// Opens the DirectSound device on the given window at priority level. SoundListener and
        /// SoundEffect read it through DirectSoundDevice, so this must run before either is built.
        /// </summary>
        public void Init(IntPtr hwnd)
        {
            directSoundDevice = new Microsoft.DirectX.DirectSound.Device();
            directSoundDevice.SetCooperativeLevel(hwnd, Microsoft.DirectX.DirectSound.CooperativeLevel.Priority);
        }
        
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static ResourceCenter Instance()
        {
            if (localObject == null)
                localObject = new ResourceCenter();
            return localObject;
        }
        private static ResourceCenter localObject = null;

        #endregion

        #region Methods

        /// <summary>
        /// Returns a value in the range [0, 1), taken from Random.NextDouble.
        /// </summary>
        public float RandomFloat()
        {
            return (float)rand.NextDouble();
        }

        /// <summary>
        /// min is inclusive and max exclusive, as in Random.Next, and the int comes back as a
        /// float. For example, RandomInt(0, 3) yields 0, 1 or 2.
        /// </summary>
        public float RandomInt(int min, int max)
        {
            return rand.Next(min,max);
        }

        #region Device-Depended Interface Methods
        /// <summary>
        /// Stores the new device and lets every mesh resource build itself on it. It then replaces
        /// each font with a fresh one made from its ID's description and creates the sprite. Fonts
        /// keep their ID objects, so IDs held by callers stay valid. After OnDestroyDevice the font
        /// values are null, and this is where the fonts come back.
        /// </summary>
        public void OnCreateDevice(DXDevice device, SurfaceDescription backBufferDescription)
        {
            this.device = device;
            
            // update the device for mesh resources
            foreach (MeshResource mr in meshCache.Values)
            {
                mr.OnCreateDevice(device, backBufferDescription);
            }

            // update device for fonts
            Hashtable newFontCache = new Hashtable(8); 
            // The new table is filled while fontCache is being enumerated and is swapped in only
            // afterwards. Writing into the table being walked would break the foreach.
            foreach (FontID fontID in fontCache.Keys)
            {
                if (fontID != null)
                {
                    // A font that is still live is disposed before its replacement is made. A null
                    // value means OnDestroyDevice has already released it.
                    if (fontCache[fontID] != null && !(fontCache[fontID] as Microsoft.DirectX.Direct3D.Font).Disposed)
                    {
                        (fontCache[fontID] as Microsoft.DirectX.Direct3D.Font).Dispose();
                    }
                    // The same ID object becomes the key again, so its user count carries over to
                    // the rebuilt font.
                    newFontCache.Add(fontID, new Microsoft.DirectX.Direct3D.Font(device, fontID.Description));
                }
            }
            fontCache = newFontCache;

            // update sprite object
            sprite = new Sprite(device);
        }

        /// <summary>
        /// Called after every reset: the screen takes the back buffer's size, and what
        /// OnLostDevice released is built again, textures from their IDs.
        /// </summary>
        public void OnResetDevice(DXDevice device, SurfaceDescription backBufferDescription)
        {
            this.device = device;
            screenSize = new Size(backBufferDescription.Width, backBufferDescription.Height);

            foreach (MeshResource mr in meshCache.Values)
            {
                mr.OnResetDevice(device, backBufferDescription);
            }

            // reload textures; the keys are copied because the values change
            foreach (TextureID key in new ArrayList(textureCache.Keys))
            {
                // A file that fails to reload is skipped quietly, and its entry keeps whatever
                // value it already had.
                try
                {
                    switch (key.Type)
                    {
                        case ResourceType.Texture:
                            // 2D keys hold the width, height and format read from the file. A
                            // texture first requested with -1 sizes therefore reloads at its real
                            // size, for example 256 by 128.
                            textureCache[key] = TextureLoader.FromFile(device, key.FileName, key.Width, key.Height,
                                key.MipLevels, key.Usage, key.Format, key.Pool, key.Filter, key.MipFilter, key.ColorKey);
                            break;
                        case ResourceType.CubeTexture:
                            // Cube keys keep the requested edge length in Width.
                            textureCache[key] = TextureLoader.FromCubeFile(device, key.FileName, key.Width,
                                key.MipLevels, key.Usage, key.Format, key.Pool, key.Filter, key.MipFilter, key.ColorKey);
                            break;
                        case ResourceType.VolumeTexture:
                            // Volume keys keep width, height and depth exactly as they were
                            // requested.
                            textureCache[key] = TextureLoader.FromVolumeFile(device, key.FileName, key.Width, key.Height,
                                key.Depth, key.MipLevels, key.Usage, key.Format, key.Pool, key.Filter, key.MipFilter, key.ColorKey);
                            break;
                    }
                }
                catch { }
            }

            // Fonts, effects and the sprite were not disposed in OnLostDevice, so they are only
            // told to rebuild their device objects here.
            foreach (Microsoft.DirectX.Direct3D.Font f in fontCache.Values)
            {
                if (f != null && !f.Disposed)
                    f.OnResetDevice();
            }
            foreach (DXEffect e in effectCache.Values)
                if (e != null && !e.Disposed)
                    e.OnResetDevice();
            if (sprite != null)
                sprite.OnResetDevice();

            // Raised last, so handlers see the new ScreenSize and the rebuilt resources.
            if (screenSizeChanged != null)
                screenSizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs before a device reset. Meshes, fonts, effects and the sprite release their
        /// device-dependent parts but stay in their caches. Textures are disposed outright and
        /// rebuilt from their IDs in OnResetDevice. No key is added or removed, so the loops can
        /// walk the tables directly.
        /// </summary>
        public void OnLostDevice()
        {
            // release mesh resources
            foreach (MeshResource mr in meshCache.Values)
            {
                mr.OnLostDevice();
            }

            // release textures
            foreach (TextureID key in textureCache.Keys)
            {
                switch (key.Type)
                {
                    case ResourceType.Texture:
                        // 2D entries are also checked for Disposed. Cube and volume entries are
                        // disposed whenever they are non-null.
                        if (textureCache[key] as Texture != null && !(textureCache[key] as Texture).Disposed) 
                        {
                            (textureCache[key] as Texture).Dispose();
                        } break;
                    case ResourceType.CubeTexture:
                        if ((textureCache[key] as CubeTexture) != null) 
                        {
                            (textureCache[key] as CubeTexture).Dispose();
                        } break;
                    case ResourceType.VolumeTexture:
                        if ((textureCache[key] as VolumeTexture) != null) 
                        {
                            (textureCache[key] as VolumeTexture).Dispose();
                        } break;
                }
            }
            // release fonts
            foreach(Microsoft.DirectX.Direct3D.Font f in fontCache.Values)
            {
                if(f != null && !f.Disposed)
                    f.OnLostDevice();
            }
            // release effects
            foreach (DXEffect e in effectCache.Values)
                if (e != null && !e.Disposed)
                    e.OnLostDevice();

            // release the sprite
            if (sprite != null)
                sprite.OnLostDevice();
        }

        /// <summary>
        /// Final device teardown. Mesh resources destroy their device objects, and every font is
        /// disposed while its ID is kept with a null value so OnCreateDevice can rebuild it. The
        /// sprite is disposed. The texture and effect caches are not touched here.
        /// </summary>
        public void OnDestroyDevice()
        {
            // destroy mesh resources
            foreach (MeshResource mr in meshCache.Values)
            {
                mr.OnDestroyDevice();
            }

            // destroy fonts
            Hashtable newFontCache = new Hashtable(8); 
            foreach (FontID fontID in fontCache.Keys)
            {
                // Only IDs that still hold a font are carried into the new table; an ID whose
                // value was already null is dropped.
                if (fontID != null && fontCache[fontID] != null)
                {
                    (fontCache[fontID] as Microsoft.DirectX.Direct3D.Font).Dispose();
                    newFontCache[fontID] = null;
                }
            }
            fontCache.Clear();
            fontCache = newFontCache;

            // destroy the sprite
            if (sprite != null)
            {
                sprite.Dispose();
                sprite = null;
            }
        }
        #endregion
        #region IDisposable implementation
        /// <summary>
        /// Releases everything, whatever the user counts. Each ID is disposed repeatedly until its
        /// count reaches zero and its entry is removed, and then the sprite and the sound device
        /// go. Keys are copied into an ArrayList first because the Dispose methods remove entries
        /// from the table being walked.
        /// </summary>
        public void Dispose()
        {
            //
            // dispose of the meshes
            //

            // dispose of mesh objects
            foreach (MeshID id in new ArrayList(meshCache.Keys))
            {
                // One call only lowers the user count, so it is repeated until the resource is
                // disposed and its entry gone.
                while (meshCache[id] != null)
                    DisposeMesh(id);
            }
            // Clear drops any key that is still present, such as one whose value was null from the
            // start. The while loop never enters for such a key.
            meshCache.Clear();

            //
            // Textures
            //

            // dispose of texture objects
            foreach (TextureID id in new ArrayList(textureCache.Keys))
            {
                // A 2D entry whose load failed holds null, so the loop skips it and the Clear
                // below removes it.
                while (textureCache[id] != null)
                    DisposeTexture(id);
            }
            textureCache.Clear();

            //
            // Fonts
            //

            // dispose fonts
            foreach (FontID id in new ArrayList(fontCache.Keys))
            {
                // Fonts left with null values by OnDestroyDevice are skipped in the same way and
                // cleared afterwards.
                while (fontCache[id] != null)
                    DisposeFont(id);
            }
            fontCache.Clear();

            //
            // Effects
            //

            // dispose of effects
            foreach(EffectID id in new ArrayList(effectCache.Keys))
            {
                while (effectCache[id] != null)
                    DisposeEffect(id);
            }
            effectCache.Clear();

            // the sprite and the sound device
            if (sprite != null)
                sprite.Dispose();
            // The device opened in Init is released last.
            if (directSoundDevice != null)
                directSoundDevice.Dispose();

        }
        #endregion

        #region Effect methods

        /// <summary>
        /// Matches on file name alone, ignoring case; defines, include handler, flags and pool are
        /// not compared. On a match it raises that ID's count and returns it. Otherwise it compiles
        /// the effect from the file on the current device and stores it under a new ID.
        /// </summary>
        public EffectID CreateEffect(string effectFile, Macro[] defines, Include includeFile,
            ShaderFlags flags, EffectPool effectPool)
        {
            foreach (EffectID id in effectCache.Keys)
            {
                if (String.Compare(id.EffectFile, effectFile, true) == 0)
                {
                    // don't create a new one, just use existing one
                    id.IncrementCount();
                    return id;
                }
            }

            // create a new effect
            string errorList = string.Empty;
            Microsoft.DirectX.Direct3D.Effect effect = Microsoft.DirectX.Direct3D.Effect.FromFile(
                device, effectFile, defines, includeFile, null, flags, effectPool, out errorList);
            // create a new identifier
            EffectID effectID = new EffectID(effectFile);

            effectCache.Add(effectID, effect);
            return effectID;
        }

        /// <summary>
        /// Returns null for an ID that is not in the cache, since the Hashtable indexer gives null
        /// for a missing key. The other Get methods with an as cast behave the same way.
        /// </summary>
        public DXEffect GetEffect(EffectID id)
        {
            return effectCache[id] as DXEffect;
        }

        /// <summary>
        /// Lowers the count and, once it is zero or below, disposes the effect and removes the
        /// entry. An ID that is not in the cache is ignored.
        /// </summary>
        public void DisposeEffect(EffectID id)
        {
            if (effectCache[id] != null)
            {
                id.DecrementCount();
                if (id.Count <= 0)
                {
                    (effectCache[id] as Microsoft.DirectX.Direct3D.Effect).Dispose();
                    effectCache.Remove(id);
                }
            }
        }

        #endregion

        #region Font methods
        /// <summary>
        /// Packs the arguments into a FontDescription and shares the lookup of the other overload.
        /// mip becomes MipLevels and fontName becomes FaceName.
        /// </summary>
        public FontID CreateFont(int fontSize, int width, FontWeight weight,
                int mip, bool italic, CharacterSet charSet,
                Precision outputPrecision, FontQuality quality,
                PitchAndFamily pandf, string fontName)
        {
            FontDescription description = new FontDescription();
            description.Height = fontSize;
            description.Width = width;
            description.Weight = weight;
            description.MipLevels = mip;
            description.IsItalic = italic;
            description.CharSet = charSet;
            description.OutputPrecision = outputPrecision;
            description.Quality = quality;
            description.PitchAndFamily = pandf;
            description.FaceName = fontName;

            return CreateFont(description);
        }

        /// <summary>
        /// A cached font is reused only when every compared field matches: face name (ignoring
        /// case), character set, height, italic, mip levels, output precision, pitch and family,
        /// quality, weight and width. Otherwise a new font is made on the current device under a
        /// new FontID that holds the description, which OnCreateDevice later uses to rebuild it.
        /// </summary>
        public FontID CreateFont(FontDescription desc)
        {
            // if the font description already exists
            foreach(FontID fontID in fontCache.Keys)
            {
                if(String.Compare(fontID.Description.FaceName, desc.FaceName, true) == 0)
                {
                    if (fontID.Description.CharSet == desc.CharSet)
                    {
                        if (fontID.Description.Height == desc.Height)
                        {
                            if (fontID.Description.IsItalic == desc.IsItalic)
                            {
                                if (fontID.Description.MipLevels == desc.MipLevels)
                                {
                                    if (fontID.Description.OutputPrecision == desc.OutputPrecision)
                                    {
                                        if (fontID.Description.PitchAndFamily == desc.PitchAndFamily)
                                        {
                                            if (fontID.Description.Quality == desc.Quality)
                                            {
                                                if (fontID.Description.Weight == desc.Weight)
                                                {
                                                    if (fontID.Description.Width == desc.Width)
                                                    {
                                                        // this is a matching font, so increment the counter and return the ID
                                                        fontID.IncrementCount();
                                                        return fontID;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // if the font cannot be found, create a new one
            Microsoft.DirectX.Direct3D.Font font = new Microsoft.DirectX.Direct3D.Font(device, desc);
            // create a new identifier
            FontID id = new FontID(desc);

            fontCache.Add(id, font);
            return id;
        }

        public Microsoft.DirectX.Direct3D.Font GetFont(FontID id)
        {
            return fontCache[id] as Microsoft.DirectX.Direct3D.Font;
        }

        /// <summary>
        /// Follows the same counting rule as DisposeEffect.
        /// </summary>
        public void DisposeFont(FontID id)
        {
            if (fontCache[id] != null)
            {
                id.DecrementCount();
                // dispose of the resources if counter is zero
                if (id.Count <= 0)
                {
                    (fontCache[id] as Microsoft.DirectX.Direct3D.Font).Dispose();
                    fontCache.Remove(id);
                }
            }
        }
        #endregion

        #region Texture methods
        #region Texture 2D
        /// <summary>
        /// Requests the D3DX defaults (-1) for width, height and mip levels, Format.Unknown, the
        /// managed pool, default filters and no color key.
        /// </summary>
        public TextureID CreateTextureFromFile(string filename)
        {
            return CreateTextureFromFileEx(filename, -1, -1, -1, Usage.None, 
                Format.Unknown, Pool.Managed, DefaultFilter, DefaultFilter, 0);
        }

        /// <summary>
        /// Returns null when the file does not exist. Otherwise it returns a matching cached 2D ID,
        /// or it loads the file and stores it under a new ID built from the file's real width,
        /// height and format with depth 0. If loading fails, the ID is still stored, with a null
        /// texture.
        /// </summary>
        public TextureID CreateTextureFromFileEx(string path, 
            int w, int h, int mip, Usage usage, Microsoft.DirectX.Direct3D.Format format,
            Pool pool, Filter filter, Filter mipfilter, int colorkey)
        {
            // if the file doesn't exist, return a null; File.Exists does not follow Mono's IOMAP,
            // so the path is tested with this platform's separator
            if (!File.Exists(path.Replace('\\', Path.DirectorySeparatorChar)))
                return null;

            // see if the same file is there in the cache
            foreach (TextureID key in textureCache.Keys)
            {
                // The stored ID holds the image's real size and format, so a request made with -1
                // or Format.Unknown, which takes them from the file, matches any of them.
                if (String.Compare(key.FileName, path, true) == 0 && 
                    (w == -1 || key.Width == w) && (h == -1 || key.Height == h) && key.MipLevels == mip && 
                    key.Usage == usage && (format == Format.Unknown || key.Format == format) && key.Pool == pool &&
                    key.Type == ResourceType.Texture)
                {
                    key.IncrementCount();
                    // return the existing key
                    return key;
                }
            }

            // get the image information
            ImageInformation imageInfo = TextureLoader.ImageInformationFromFile(path);

            // load the file from disk
            Microsoft.DirectX.Direct3D.Texture tex = null;
            // A load failure is swallowed and leaves tex null. GetTexture then returns null for
            // this ID, and DisposeTexture ignores it.
            try
            {
            tex = TextureLoader.FromFile(device, path, w, h, mip, 
                usage, format, pool, filter, mipfilter, colorkey);
            }catch{}
            
            // create a new identifier
            TextureID texID = new TextureID(path, imageInfo.Width, imageInfo.Height, 0,
                mip, usage, imageInfo.Format, filter, mipfilter, colorkey,
                pool, ResourceType.Texture);

            textureCache.Add(texID, tex);
            return texID;
        }
#endregion
        #region Cubic Texture
        /// <summary>
        /// Uses the same defaults as CreateTextureFromFile, for a cube map; a size of -1 is the
        /// D3DX default.
        /// </summary>
        public TextureID CreateCubeTextureFromFile(string filename)
        {
            return CreateCubeTextureFromFileEx(filename, -1, -1, 
                Usage.None, Format.Unknown, Pool.Managed, 
                DefaultFilter, DefaultFilter, 0);
        }

        /// <summary>
        /// The ID records the requested size (in Width) and the requested format rather than the
        /// file's. A later request therefore matches only with the same values, -1 included.
        /// </summary>
        public TextureID CreateCubeTextureFromFileEx(string filename, int size, int mip,
            Usage usage, Microsoft.DirectX.Direct3D.Format format, Pool pool,
            Filter filter, Filter mipfilter, int colorkey)
        {
            // see if the same file is there in the cache
            foreach (TextureID key in textureCache.Keys)
            {
                if (String.Compare(key.FileName, filename, true) == 0 &&
                    key.Width == size && key.MipLevels == mip &&
                    key.Usage == usage && key.Format == format && key.Pool == pool &&
                    key.Type == ResourceType.CubeTexture)
                {
                    key.IncrementCount();
                    // return the existing key
                    return key;
                }
            }
            // load the file from disk
            CubeTexture tex = TextureLoader.FromCubeFile(
                device, filename, size, mip, usage, format, pool, filter, mipfilter, colorkey);

            // create a new identifier
            TextureID texID = new TextureID(filename, size, 0, 0, mip, usage, format, filter,
                mipfilter, colorkey, pool, ResourceType.CubeTexture);

            textureCache.Add(texID, tex);
            return texID;


        }
        #endregion
        #region Volume Texture
        public TextureID CreateVolumeTextureFromFile(string filename)
        {
            return CreateVolumeTextureFromFileEx(filename, -1, -1, -1, -1,
                Usage.None, Format.Unknown, Pool.Managed,
                DefaultFilter, DefaultFilter, 0);
        }

        /// <summary>
        /// Works like the cube version in three dimensions, and the ID stores w, h and depth
        /// exactly as passed.
        /// </summary>
        public TextureID CreateVolumeTextureFromFileEx(string filename, int w, int h, int depth, int mip,
            Usage usage, Microsoft.DirectX.Direct3D.Format format, Pool pool, Filter filter, Filter mipfilter, int colorkey)
        {
            // see if the same file is there in the cache
            foreach (TextureID key in textureCache.Keys)
            {
                if (String.Compare(key.FileName, filename, true) == 0 &&
                    key.Width == w && key.Height == h && key.Depth == depth && key.MipLevels == mip &&
                    key.Usage == usage && key.Format == format && key.Pool == pool &&
                    key.Type == ResourceType.VolumeTexture)
                {
                    key.IncrementCount();
                    // return the existing key
                    return key;
                }
            }

            // load the file from disk
            VolumeTexture tex = TextureLoader.FromVolumeFile(
                device, filename, w, h, depth, mip, usage, format, pool, filter, mipfilter, colorkey);

            // create a new identifier
            TextureID texID = new TextureID(filename, w, h, depth, mip, 
                usage, format, filter, mipfilter, colorkey, pool, ResourceType.VolumeTexture);

            textureCache.Add(texID, tex);
            return texID;

        }
        #endregion
        #region other common texture methods
        /// <summary>
        /// The result can be cast to Texture, CubeTexture or VolumeTexture according to id.Type.
        /// </summary>
        public BaseTexture GetTexture(TextureID id)
        {
            return textureCache[id] as BaseTexture;
        }

        /// <summary>
        /// Lowers the count and, once it is zero or below, disposes the object through the type
        /// named in the ID and removes the entry. Entries that hold null, such as a failed 2D load,
        /// are ignored.
        /// </summary>
        public void DisposeTexture(TextureID id)
        {
            if (textureCache[id] != null)
            {
                id.DecrementCount();
                // dispose of the resources if counter is zero
                if (id.Count <= 0)
                {
                    switch (id.Type)
                    {
                        case ResourceType.Texture:
                            (textureCache[id] as Texture).Dispose();
                        break;
                    case ResourceType.CubeTexture:
                            (textureCache[id] as CubeTexture).Dispose();
                        break;
                    case ResourceType.VolumeTexture:
                            (textureCache[id] as VolumeTexture).Dispose();
                        break;
                    }
                    textureCache.Remove(id);
                }
            }
        }


        #endregion
        #endregion


        #region Mesh methods
        /// <summary>
        /// File meshes match on path alone, ignoring case, and MeshResource.CreateFromFile loads a
        /// new one on the current device.
        /// </summary>
        public MeshID CreateMeshFromFile(string path)
        {
            // if there is a matching mesh obect then return that
            foreach (MeshID id in meshCache.Keys)
            {
                if (String.Compare(id.Name, path, true) == 0)
                {
                    id.IncrementCount();
                    return id;
                }
            }

            // create a new mesh if the file is not in the cache already
            MeshResource mr = new MeshResource();
            mr.CreateFromFile(device, path);
            
            // create a new mesh ID
            MeshID meshID = new MeshID(path);

            meshCache.Add(meshID, mr);
            return meshID;
        }

        /// <summary>
        /// Built-in shapes are matched on a fixed name, their sizes in Size1 to Size5 and the
        /// material's hash code in Value1. For example, CreateMeshBox(1, 2, 3, mat) stores
        /// MeshID("box", 1, 2, 3, 0, 0, mat.GetHashCode()), and a second call with the same values
        /// reuses that ID.
        /// </summary>
        public MeshID CreateMeshBox(float width, float height, float depth, Microsoft.DirectX.Direct3D.Material mat)
        {
            // search for existing material
            foreach (MeshID id in meshCache.Keys)
            {
                if (String.Compare(id.Name, "box", true) == 0 && 
                    id.Size1 == width && 
                    id.Size2 == height && 
                    id.Size3 == depth && 
                    id.Value1 == mat.GetHashCode())
                {
                    id.IncrementCount();
                    return id;
                }
            }

            // create a new mesh resource if it isn't already in the cache
            MeshResource mr = new MeshResource();
            mr.CreateBox(device, width, height, depth, mat);

            // create a new mesh ID
            MeshID meshID = new MeshID("box", width, height, depth, 0, 0, mat.GetHashCode());

            meshCache.Add(meshID, mr);
            return meshID;
        }

        /// <summary>
        /// The side count is stored in Size2 and compared there; Size3 to Size5 stay 0.
        /// </summary>
        public MeshID CreateMeshPolygon(float length, int sides, Material mat)
        {
            // search for existing material
            foreach (MeshID id in meshCache.Keys)
            {
                if (String.Compare(id.Name, "polygon", true) == 0 &&
                    id.Size1 == length && 
                    id.Size2 == sides &&
                    id.Value1 == mat.GetHashCode())
                {
                    id.IncrementCount();
                    return id;
                }
            }

            // create a new mesh resource if it isn't already in the cache
            MeshResource mr = new MeshResource();
            mr.CreatePolygon(device, length, sides, mat);

            // create a new mesh ID
            MeshID meshID = new MeshID("polygon", length, sides, 0, 0, 0, mat.GetHashCode());

            meshCache.Add(meshID, mr);
            return meshID;
        }

        public MeshID CreateMeshSphere(float radius, int slices, int stacks, Microsoft.DirectX.Direct3D.Material mat)
        {
            // search for existing 
            foreach (MeshID id in meshCache.Keys)
            {
                if (String.Compare(id.Name, "sphere", true) == 0 &&
                    id.Size1 == radius && 
                    id.Size2 == slices && 
                    id.Size3 == stacks &&
                    id.Value1 == mat.GetHashCode())
                {
                    id.IncrementCount();
                    return id;
                }
            }

            // create a new mesh resource if it isn't already in the cache
            MeshResource mr = new MeshResource();
            mr.CreateSphere(device, radius, slices, stacks, mat);

            // create a new mesh ID
            MeshID meshID = new MeshID("sphere", radius, slices, stacks, 0, 0, mat.GetHashCode());

            meshCache.Add(meshID, mr);
            return meshID;
        }

        public MeshID CreateMeshCylinder(float radius1, float radius2, float length, int slices, int stacks, 
            Microsoft.DirectX.Direct3D.Material mat)
        {
            // search for existing 
            foreach (MeshID id in meshCache.Keys)
            {
                if (String.Compare(id.Name, "cylinder", true) == 0 &&
                    id.Size1 == radius1 && 
                    id.Size2 == radius2 &&
                    id.Size3 == length && 
                    id.Size4 == slices && 
                    id.Size5 == stacks && 
                    id.Value1 == mat.GetHashCode())
                {
                    id.IncrementCount();
                    return id;
                }
            }

            // create a new mesh resource if it isn't already in the cache
            MeshResource mr = new MeshResource();
            mr.CreateCylinder(device, radius1, radius2, length, slices, stacks, mat);

            // create a new mesh ID
            MeshID meshID = new MeshID("cylinder", radius1, radius2, length, slices, stacks, mat.GetHashCode());

            meshCache.Add(meshID, mr);
            return meshID;
        }

        public MeshID CreateMeshTorus(float innerRadius, float outerRadius, int sides, int rings, 
            Microsoft.DirectX.Direct3D.Material mat)
        {
            // search for existing 
            foreach (MeshID id in meshCache.Keys)
            {
                if (String.Compare(id.Name, "torus", true) == 0 &&
                    id.Size1 == innerRadius && 
                    id.Size2 == outerRadius && 
                    id.Size3 == sides && id.Size4 == rings && id.Value1 == mat.GetHashCode())
                {
                    id.IncrementCount();
                    return id;
                }
            }

            // create a new mesh resource if it isn't already in the cache
            MeshResource mr = new MeshResource();
            mr.CreateTorus(device, innerRadius, outerRadius, sides, rings, mat);

            // create a new mesh ID
            MeshID meshID = new MeshID("torus", innerRadius, outerRadius, sides, rings, 0, mat.GetHashCode());

            meshCache.Add(meshID, mr);
            return meshID;
        }

        /// <summary>
        /// Text meshes use the text itself as the name and the font's hash code as Size3. The name
        /// compare ignores case, so "Score" and "SCORE" with all other values equal share one mesh.
        /// </summary>
        public MeshID CreateMeshTextFromFont(System.Drawing.Font font, string text, 
            float deviation, float extrusion, Microsoft.DirectX.Direct3D.Material mat)
        {
            // search for existing
            foreach (MeshID id in meshCache.Keys)
            {
                if (String.Compare(id.Name, text, true) == 0 &&
                    id.Size1 == deviation && 
                    id.Size2 == extrusion &&
                    id.Size3 == font.GetHashCode() && 
                    id.Value1 == mat.GetHashCode())
                {
                    id.IncrementCount();
                    return id;
                }
            }

            // create a new mesh resource if it isn't already in the cache
            MeshResource mr = new MeshResource();
            mr.CreateTextFromFont(device, font, text, deviation, extrusion, mat);

            // create a new mesh ID
            MeshID meshID = new MeshID(text, deviation, extrusion, font.GetHashCode(), 0, 0, mat.GetHashCode());

            meshCache.Add(meshID, mr);
            return meshID;
        }

        /// <summary>
        /// Draws through the MeshResource on the current device, passing range and materialsType
        /// through unchanged. For an ID that is no longer cached, the as cast yields null and the
        /// call throws.
        /// </summary>
        public void RenderMesh(MeshID id, float range, uint materialsType)
        {
            (meshCache[id] as MeshResource).Render(device, range, materialsType);
        }

        public Microsoft.DirectX.Direct3D.Mesh GetMesh(MeshID id)
        {
            return (meshCache[id] as MeshResource).GetMesh();
        }

        /// <summary>
        /// Follows the same counting rule as the other Dispose methods; Dispose calls it repeatedly
        /// until the entry is gone.
        /// </summary>
        public void DisposeMesh(MeshID id)
        {
            if (meshCache[id] != null)
            {
                id.DecrementCount();
                // dispose of the resources if counter is zero
                if (id.Count <= 0)
                {
                    (meshCache[id] as MeshResource).Dispose();
                    meshCache.Remove(id);
                }
            }
        }                
        #endregion
        #endregion
    }
    #endregion
}

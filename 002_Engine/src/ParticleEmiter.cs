/*
 * Simulates up to 2000 point particles in a fixed array and draws them as point sprites. Update
 * ages and moves the active particles, then spawns new ones at Productivity per unit of dT until
 * Amount have been produced in total. Render copies the active particles, in slot order, into a
 * vertex array and uploads it to a dynamic vertex buffer for one point-list draw. The count of
 * active particles bounds both scans, and firstEmptySlot shortens the search for a free slot. The
 * vertex buffer lives in the default pool, so it is dropped on device loss and rebuilt on reset.
 */
namespace Engine
{
    using System;
    using System.IO;
    using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	/// Summary description for ParticleEmiter.
	/// </summary>
	public class ParticleEmiter : Object3D, IDynamic, IRenderable, IDeviceDepended
	{
		/*
		 * константы
		 */
		private const int	MaxParticles = 2000;
		/*
		 * приватные переменные
		 */
		private int				count;
		/// <summary>
		/// Total spawned over the emitter's life. It is never lowered, so spawning stops for good
		/// once it reaches Amount.
		/// </summary>
		private int				produced;
		private Particle[]		particles = new Particle[MaxParticles];
		/// <summary>
		/// Every slot below this index holds an active particle. Deaths lower it and spawns move it
		/// past the slot just filled, so the free-slot search can start here.
		/// </summary>
		private int				firstEmptySlot = 0;
		/// <summary>
		/// Scratch vertex array, packed with the active particles from index 0 on each Render.
		/// </summary>
		private CustomVertex.PositionColored[]	verticies;

		#region Emiter variables
		/// <summary>размеры эмиттера</summary>
		private Vector3			emiterSize;
		private Vector3			startVelocity;
		private Vector3			startVelocityMargin;
		private Vector3			gravity;
		private Vector3			friction;
		private Vector3			noise;
		/// <summary>
		/// Particles per unit of dT time; zero spawns none.
		/// </summary>
		private float			productivity;
		private int				amount;
		private float			lifeTime;
		private float			lifeTimeMargin;
		private float			particleSize;
		/// <summary>
		/// ARGB colour as an int. The top byte is the base alpha that AnimatedAlpha scales.
		/// </summary>
		private int				color;
		private bool			animatedAlpha;
		private bool			animatedPosition;

		public Vector3 EmiterSize
		{
			get{ return emiterSize; }
			set{ emiterSize = value; }
		}
		public Vector3 StartVelocity
		{
			get{ return startVelocity; }
			set{ startVelocity = value; }
		}
		public Vector3 StartVelocityMargin
		{
			get{ return startVelocityMargin; }
			set{ startVelocityMargin = value; }
		}
		public Vector3 Gravity
		{
			get{ return gravity; }
			set{ gravity = value; }
		}
		public Vector3 Friction
		{
			get{ return friction; }
			set{ friction = value; }
		}
		public Vector3 Noise
		{
			get{ return noise; }
			set{ noise = value; }
		}
		public float Productivity
		{
			get{ return productivity; }
			set{ productivity = value; }
		}
		public int Amount
		{
			get{ return amount; }
			set{ amount = value; }
		}
		public float LifeTime
		{
			get{ return lifeTime; }
			set{ lifeTime = value; }
		}
		public float LifeTimeMargin
		{
			get{ return lifeTimeMargin; }
			set{ lifeTimeMargin = value; }
		}
		public float ParticleSize
		{
			get{ return particleSize; }
			set{ particleSize = value; }
		}
		public int Color
		{
			get{ return color; }
			set{ color = value; }
		}
		public bool AnimatedAlpha
		{
			get{ return animatedAlpha; }
			set{ animatedAlpha = value; }
		}
		public bool AnimatedPosition
		{
			get{ return animatedPosition; }
			set{ animatedPosition = value; }
		}
		#endregion Emiter variables

		#region Graphics
		/// <summary>
		/// Default-pool buffer, so it does not survive device loss; see OnLostDevice and
		/// OnResetDevice.
		/// </summary>
		VertexBuffer	vertexBuffer;
		private MaterialResource	material;
		#endregion Graphics

		#region private variables

		private float productiveTime;

		#endregion private variables
		/**
		 * конструктор
		 */
		public ParticleEmiter(string name, string texturePath) : base(name)
		{
			vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), MaxParticles, ResourceCenter.Instance().Device, Usage.Dynamic | Usage.WriteOnly | Usage.Points, VertexFormats.Position | VertexFormats.Diffuse, Pool.Default);
			verticies = new CustomVertex.PositionColored[MaxParticles];
			ExtendedMaterial em = new ExtendedMaterial();
			Material mtrl = new Material();
			mtrl.Ambient = System.Drawing.Color.White;
			em.Material3D = mtrl;
			// The path is split so that MaterialResource can join folder and file name again. The
			// material type it derives from the texture format decides which render passes draw
			// the emitter.
			em.TextureFilename = System.IO.Path.GetFileName(texturePath);
			material = new MaterialResource(em, System.IO.Path.GetDirectoryName(texturePath));
			// Friction multiplies velocity once per Update, not per unit of time. A value of 1
			// keeps the speed, while 0.9 would leave 0.9 to the power n after n frames.
			this.Friction = new Vector3(1,1,1);
			this.AnimatedPosition = true;
		}

		public void Update(double time, float dT)
		{
			// генерим существующие частицы
			int i2=0;
			// The scan stops once it has passed as many live particles as count, so a few live
			// particles at low indexes skip most of the 2000 slots.
			for(int i=0; i<MaxParticles; i++)
			{
				if ( particles[i].active )
				{
					particles[i].lifeTime -= dT;
					// проверяем на жизнь
					if ( particles[i].lifeTime < 0 )
					{
						particles[i].active = false;
						// A dying particle lowers count without being counted in i2, so the stop
						// test still matches the live particles that remain.
						--count;
						// сбрасываем пустой флаг
						if (i < firstEmptySlot)
							firstEmptySlot = i;
						continue;
					}
					if (AnimatedPosition)
					{
						particles[i].velocity += this.Gravity * dT;
						particles[i].velocity.X *= this.Friction.X;
						particles[i].velocity.Y *= this.Friction.Y;
						particles[i].velocity.Z *= this.Friction.Z;
						// Noise uses one random draw for all three axes, so the jitter moves along
						// the Noise vector rather than in a random direction.
						particles[i].position += particles[i].velocity*dT + this.Noise*(ResourceCenter.Instance().RandomFloat()-0.5f);
					}
					
					// инкрементим счетчик рабочих частиц
					++i2;
				}
				if (i2>=count) break;
			}

			// порождаем частицы на время
			if (produced < Amount)
			{
				productiveTime += dT;
				// Whole particles due so far. At Productivity 50 and dT 0.016, the first frame
				// gives 0.8 and k=0, so time keeps building. The next frame gives 1.6 and k=1, and
				// the reset drops the leftover fraction.
				int k = (int)(Productivity * productiveTime);
				if (k > 0 || Productivity == 0)
				{
					productiveTime = 0;
				}
				// Keeps the pool from overflowing: with 1995 live particles and k=10, k becomes 5.
				if (count + k > MaxParticles)
					k = MaxParticles - count;
				// генерируем
				for (int j=0; j<k; j++)
				{
					// Because count plus k stays within the pool, a free slot exists at or above
					// firstEmptySlot.
					int k1 = firstEmptySlot;
					while (particles[k1].active) ++k1;
					firstEmptySlot = k1 + 1;
					particles[k1].active = true;
					// Life is LifeTime plus a random share of LifeTimeMargin, in the units of dT.
					particles[k1].lifeTime = this.LifeTime + ResourceCenter.Instance().RandomFloat()*this.LifeTimeMargin;
					// The start point is random within a box of EmiterSize centred on the emitter,
					// then transformed by its matrix. Particles therefore live in world space, and
					// later moves of the emitter do not drag them along.
					particles[k1].position = Vector3.TransformCoordinate(new Vector3(this.EmiterSize.X*(ResourceCenter.Instance().RandomFloat()-0.5f), this.EmiterSize.Y*(ResourceCenter.Instance().RandomFloat()-0.5f), this.EmiterSize.Z*(ResourceCenter.Instance().RandomFloat()-0.5f)), matrix);
					// Start velocity gets jitter from StartVelocityMargin but is not rotated by
					// the matrix, so it is in world axes.
					particles[k1].velocity = this.StartVelocity + new Vector3(this.StartVelocityMargin.X*(ResourceCenter.Instance().RandomFloat()-0.5f), this.StartVelocityMargin.Y*(ResourceCenter.Instance().RandomFloat()-0.5f), this.StartVelocityMargin.Z*(ResourceCenter.Instance().RandomFloat()-0.5f));
					count++;
				}
				produced += k;
			}
		}

		public void Render(Device device, float range, uint materialsType)
		{
			// Drawn only in passes whose mask shares a bit with the texture-derived material type.
			if ( (this.material.Type & materialsType) == 0)
				return;

			CalculateMatrix();
			// чтобы не вылетело с переполнением, ограничиваем кол-во циклов по кол-ву частиц.
			int i2=0;
			// The base alpha is the top byte of Color. With AnimatedAlpha on, it fades in step
			// with the life left: an alpha of 200 at half life gives 100. Life beyond LifeTime, from
			// the margin, raises it, but never past 255.
			byte alpha = (byte)(this.Color >> 24);
			for(int i=0; i<MaxParticles; i++)
			{
				if ( particles[i].active )
				{
					verticies[i2].Position = particles[i].position;
					verticies[i2].Color = this.Color;
					if (this.AnimatedAlpha)
					{
						verticies[i2].Color &= 0x00ffffff;
						verticies[i2].Color |= ((int)(Math.Min(255f, alpha*(particles[i].lifeTime/LifeTime))))<<24;
					}
					i2++;
				}
				if (i2>=count) break;
			}
			if (i2 > 0)
			{
				// рендерим
				device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse;
			
				// Discard gives a fresh buffer. The whole 2000-entry array is written, but only
				// the first i2 points are drawn, so stale entries past them are ignored.
				GraphicsStream data = vertexBuffer.Lock(0, 0, LockFlags.Discard);
				data.Write(verticies);
				vertexBuffer.Unlock();
				
				// Identity world matrix, because positions are already in world space.
				device.Transform.World = Matrix.Identity;

				// Point sprites are scaled with distance, starting from ParticleSize.
				device.RenderState.PointSpriteEnable = true;
				device.RenderState.PointScaleEnable = true;
				device.RenderState.PointSize = this.ParticleSize;
				device.RenderState.PointScaleC = 1;

				if ( this.material.TextureID != null)
				{
					device.SetTexture(0, ResourceCenter.Instance().GetTexture(material.TextureID));
				}
				else
					device.SetTexture(0, null);

				device.SetStreamSource(0, vertexBuffer, 0);
				device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse;
				device.DrawPrimitives(PrimitiveType.PointList, 0, i2);
			}
		}
		/// <summary>
		/// Releases the vertex buffer and the texture, which the emitter alone holds.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			OnLostDevice();
			material.Dispose();
		}

		#region IDeviceDepended Members
		public void OnCreateDevice(Device device, SurfaceDescription backBufferDescription)
		{
		}

		public void OnResetDevice(Device device, SurfaceDescription backBufferDescription)
		{
			// Buffer contents are rewritten on every Render, so a fresh, empty buffer loses
			// nothing.
			this.vertexBuffer =  new VertexBuffer(typeof(CustomVertex.PositionColored), MaxParticles, device, Usage.Dynamic | Usage.WriteOnly | Usage.Points, VertexFormats.Position | VertexFormats.Diffuse, Pool.Default);
		}

		public void OnLostDevice()
		{
			if (this.vertexBuffer != null)
			{
				if (!this.vertexBuffer.Disposed)
					this.vertexBuffer.Dispose();
				this.vertexBuffer = null;
			}
		}

		public void OnDestroyDevice()
		{
		}
		#endregion

		/**
		 * структуры частицы
		 */
		private struct Particle
		{
			/// <summary>
			/// False in a new array, so all slots start free.
			/// </summary>
			public bool active;
			public Vector3 position;
			public Vector3 velocity;
			/// <summary>
			/// Time left, in the units of dT. The particle dies once this drops below zero.
			/// </summary>
			public float lifeTime;
		}
	}
}

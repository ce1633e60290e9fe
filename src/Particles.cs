/*
 * GPU particle systems and two level objects that use them. Particles builds one vertex and index
 * buffer in Init, with four corner vertices per particle carrying velocity, growth and timing.
 * Draw then only sets shader parameters for the current time, so motion is worked out by the
 * particle effect. Leak's static constructor builds six randomised spray variants for each of four
 * facings, and each leak just picks a variant and a time offset. Barrier has no behaviour of its
 * own.
 */
using System;
using System.Text;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class Leak : GameObject
	{
		/// <summary>
		/// The row is the facing (0 Up, 1 Down, 2 Left, 3 Right, matching Parts). The column is one
		/// of six random variants shared by every leak.
		/// </summary>
		static LeakPart[,] leak;

		static Leak()
		{
			leak = new LeakPart[4, 6];
			for(int d = 0; d < 4; d++)
				for(int i = 0; i < leak.GetLength(1); i++)
				{
					leak[d, i] = new LeakPart(ContentStore.Effects.waterpart, 3, 2);
					float angle, anglerange = 0.4f, speed = 7;
					float size = 0.2f;
					// Down-facing variants aim at π with spread 1 and speed 4, instead of 0.4 and
					// 7, and pass 0.4 instead of 0.2 as Create's third argument.
					if(d == 0)
						angle = 0;
					else if(d == 1)
					{
						angle = MathHelper.Pi;
						anglerange = 1;
						speed = 4;
						size = 0.4f;
					}
					else if(d == 2)
						angle = -1.1f;
					else
						angle = 1.1f;
					angle += anglerange * (Global.RndFloat() - 0.5f);

					leak[d, i].Create(300, angle, size, speed, 40);
				}
		}

		int leakid;
		int timeoffset;
		
		public Leak(BinaryReader reader)
			: base(reader) 
		{
			info[0].size = new Vector(0x10000, 0x10000);

			leakid = Global.rnd.Next(leak.GetLength(1));
			timeoffset = Global.rnd.Next(Parts.MaxTime);

			flags |= Flags.Foreground;

			Init();
		}

		public override UpdateAction Update()
		{
			Global.soundman.PlaySound("Water_Burst_Pipe", Centre, info[main].scale);

			return UpdateAction.None;
		}

		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			// The particle effect draws straight to the device, so the sprite batch is closed
			// first. It is reopened afterwards with the stencil state and counter-clockwise
			// culling.
			batch.End();
			Parts.Draw(mapping, Centre, Scale, time + timeoffset);
			batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, Global.stencilstate, RasterizerState.CullCounterClockwise);
		}

		private Particles Parts
		{
			get
			{
				if(Up == Direction.Up)
					return leak[0, leakid];
				else if(Up == Direction.Down)
					return leak[1, leakid];
				else if(Up == Direction.Left)
					return leak[2, leakid];
				else
					return leak[3, leakid];
			}
		}

		class LeakPart : Particles
		{
			public LeakPart(Texture2D tex, int texsplitx, int texsplity)
				: base(tex, texsplitx, texsplity)
			{
			}

			public void Create(int count, float centreangle, float anglerange, float spurtspeed, int time)
			{
				// The delegate reads maxtime only when Init calls it, by which point maxtime
				// equals time. Each particle therefore gets a random start within one cycle and an
				// end wrapped to the same value; with time 40, a start of 30 ends at (30 + 40) %
				// 40 = 30.
				CreateCallback cb = delegate(ref Vector4 vector, ref Vector4 rotationtime, ref Vector2 sndvector)
				{
					float angle = centreangle + anglerange * (Global.RndFloat() - 0.5f);
					float speed = spurtspeed * (0.8f + 0.4f * Global.RndFloat());

					// Angle 0 gives velocity (0, -speed) and angle π gives (0, speed).
					vector.X = speed * (float)Math.Sin(angle);
					vector.Y = -speed * (float)Math.Cos(angle);
					vector.Z = 0;
					vector.W = spurtspeed * 0.03f;

					rotationtime.Z = maxtime * Global.RndFloat();
					rotationtime.W = (rotationtime.Z + time) % maxtime;

					return maxtime;
				};

				partcount = count;
				alpha = 0.1f;
				maxtime = time;
				minstartsize = 0.2f;
				maxstartsize = 0.3f;
				minendsize = 0.4f;
				maxendsize = 0.6f;
				fadeouttime = 8;
				Init(cb);
			}
		}
	}

	class Particles
	{
		static Effect effect = ContentStore.Effects.particle;

		Texture2D tex;
		VertexBuffer pointbuf;
		IndexBuffer indexbuf;
		int texsplitx;
		int texsplity;

		protected int partcount;
		protected int maxtime;

		public int MaxTime
		{
			get
			{
				return maxtime;
			}
		}

		protected int fadeintime;

		protected int stoptime = -1;
		protected int starting = 1;

		protected float alpha = 1;

		protected int changetime = -1;

		/// <summary>
		/// The size ranges and startrand are baked into the buffers by Init, so they must be set
		/// before it. Alpha, the times and starting are read on every Draw.
		/// </summary>
		protected float minstartsize = 1;
		protected float maxstartsize = 1;
		protected float MinSize { set { minstartsize = minendsize = value; } }
		protected float MaxSize { set { maxstartsize = maxendsize = value; } }
		protected float StartSize { set { minstartsize = maxstartsize = value; } }

		protected float minendsize = 1;
		protected float maxendsize = 1;
		protected float EndSize { set { minendsize = maxendsize = value; } }

		protected Vector2 startrand = Vector2.Zero;
		protected int fadeouttime = 0x10;
		protected float maxrotate = 0.1f;

		public Particles(Texture2D tex, int texsplitx, int texsplity)
		{
			this.tex = tex;
			this.texsplitx = texsplitx;
			this.texsplity = texsplity;
		}

		protected delegate int CreateCallback(ref Vector4 vector, ref Vector4 rotationtime, ref Vector2 sndvector);

		/// <summary>
		/// The four vertices of a particle share position, velocity, size and spin. Only the corner
		/// angle in rotate.X and the texture coordinate differ, so the shader can expand each point
		/// into a rotated quad.
		/// </summary>
		protected void Init(CreateCallback cb)
		{
			starting = 0;

			VertexParticle[] pointlist = new VertexParticle[partcount * 4];
			short[] indexlist = new short[partcount * 6];

			for(int i = 0; i < partcount; i++)
			{
				Vector2 pos = Vector2.Zero;
				Vector2 texpos = Vector2.Zero;

				Vector4 vector = Vector4.Zero;
				Vector4 size = Vector4.Zero;
				Vector4 rotate = Vector4.Zero;

				Vector2 sndvector = Vector2.Zero;

				// The start offset lies within startrand on each axis, and the sign of each axis
				// is flipped independently. The default of zero puts every particle at the origin.
				pos.X = Global.RndFloat() * startrand.X;
				pos.Y = Global.RndFloat() * startrand.Y;

				if(Global.rnd.Next(2) == 0)
					pos.X = -pos.X;
				if(Global.rnd.Next(2) == 0)
					pos.Y = -pos.Y;

				// The callback fills in velocity and timing and returns the lifetime used to turn
				// end size into a growth rate. A return of 0 makes those rates infinite or NaN.
				int lifetime = cb(ref vector, ref rotate, ref sndvector);

				float w = tex.Width / texsplitx;
				float h = tex.Height / texsplity;
				float startscale = minstartsize + (maxstartsize - minstartsize) * Global.RndFloat();
				// X and Y hold half the start size, and Z and W become the growth of that half
				// size per time unit. With w 32, start scale 0.25, end scale 0.5 and a lifetime of
				// 40, X is 4 and Z is (8 - 4) / 40 = 0.1. The frame width uses integer division,
				// so a 100-pixel texture split 3 ways gives 33.
				size.X = w * startscale / 2;
				size.Y = h * startscale / 2;
				float endscale = minendsize + (maxendsize - minendsize) * Global.RndFloat();
				size.Z = w * endscale / 2;
				size.W = h * endscale / 2;
				size.Z = (size.Z - size.X) / lifetime;
				size.W = (size.W - size.Y) / lifetime;

				float r = MathHelper.TwoPi * Global.RndFloat();
				rotate.Y = maxrotate * Global.RndFloat();
				if(Global.rnd.Next(2) == 0)
					rotate.Y = -rotate.Y;

				Global.rnd.Next(texsplitx * texsplity);
				Vector2 framesize = new Vector2(1.0f / texsplitx, 1.0f / texsplity);
				Vector2 texmin = new Vector2(framesize.X * Global.rnd.Next(texsplitx), framesize.Y * Global.rnd.Next(texsplity));
				Vector2 texmax = texmin + framesize;

				for(int j = 0; j < 4; j++)
				{
					// This is the corner angle from the quad centre. Corners sit at r ± angle and
					// r + π ± angle, so a square quad has its corners at 45° offsets.
					float angle = (float)Math.Atan(size.X / size.Y);
					if(j == 0)
						rotate.X = r + angle;
					if(j == 1)
						rotate.X = r + MathHelper.Pi - angle;
					if(j == 2)
						rotate.X = r + MathHelper.Pi + angle;
					if(j == 3)
						rotate.X = r - angle;

					if(j == 0)
						texpos = new Vector2(texmax.X, texmin.Y);
					if(j == 1)
						texpos = new Vector2(texmax.X, texmax.Y);
					if(j == 2)
						texpos = new Vector2(texmin.X, texmax.Y);
					if(j == 3)
						texpos = new Vector2(texmin.X, texmin.Y);

					pointlist[i * 4 + j] = new VertexParticle(
																 pos,
																 texpos,
																 vector, size, rotate,
																 sndvector);
				}

				// Each quad is two triangles, (2,1,0) and (2,0,3). Indices are 16-bit, so
				// partcount * 4 - 1 must stay at most 32767, which allows at most 8192 particles;
				// leaks use 300.
				indexlist[i * 6 + 0] = (short)(i * 4 + 2);
				indexlist[i * 6 + 1] = (short)(i * 4 + 1);
				indexlist[i * 6 + 2] = (short)(i * 4 + 0);
				indexlist[i * 6 + 3] = (short)(i * 4 + 2);
				indexlist[i * 6 + 4] = (short)(i * 4 + 0);
				indexlist[i * 6 + 5] = (short)(i * 4 + 3);
			}

			pointbuf = new VertexBuffer(Global.graphics.GraphicsDevice, typeof(VertexParticle), VertexParticle.SizeInBytes * partcount * 4, BufferUsage.WriteOnly);
			pointbuf.SetData<VertexParticle>(pointlist);

			indexbuf = new IndexBuffer(Global.graphics.GraphicsDevice, IndexElementSize.SixteenBits, partcount * 6, BufferUsage.WriteOnly);
			indexbuf.SetData<short>(indexlist);
		}

		struct VertexParticle : IVertexType
		{
			Vector2 pos;
			Vector2 texpos;
			Vector4 vector;
			Vector4 sizetime;
			Vector4 rotate;
			Vector2 sndvector;

			static VertexDeclaration vertexdecl;
			public static VertexElement[] Elements;

			/// <summary>
			/// Matches the element layout of 2 + 2 + 4 + 4 + 4 + 2 floats, 72 bytes, with the last
			/// element at offset 64.
			/// </summary>
			public static int SizeInBytes = 18 * sizeof(float);

			static VertexParticle()
			{
				Elements = new VertexElement[]
				{
					new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
					new VertexElement(8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
					new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.PointSize, 0),
					new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.PointSize, 1),
					new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.PointSize, 2),
					new VertexElement(64, VertexElementFormat.Vector2, VertexElementUsage.PointSize, 3),
				};

				vertexdecl = new VertexDeclaration(Elements);
			}

			public VertexParticle(Vector2 pos, Vector2 texpos, Vector4 vector, Vector4 sizetime, Vector4 rotate, Vector2 sndvector)
			{
				this.pos = pos;
				this.texpos = texpos;
				this.vector = vector;
				this.sizetime = sizetime;
				this.rotate = rotate;
				this.sndvector = sndvector;
			}

			public VertexDeclaration VertexDeclaration
			{
				get
				{
					return vertexdecl;
				}
			}
		}

		/// <summary>
		/// Scale is fixed point, with 0x10000 meaning 1. A system is skipped when its centre lies
		/// more than maxrad pixels beyond any screen edge; maxrad starts at 0x100 and is scaled by
		/// the map scale and then the object scale.
		/// </summary>
		public void Draw(Map.Mapping mapping, Vector pos, int scale, int time)
		{
			Global.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
			Vector2 spos = mapping.MapToScreen(pos, false);
			int maxrad = Global.LongMultiply(0x100, mapping.Scale);
			maxrad = Global.LongMultiply(maxrad, scale);
			if(spos.X < -maxrad || spos.X > Global.screenWidth + maxrad ||
				spos.Y < -maxrad || spos.Y > Global.screenHeight + maxrad)
				return;

			// Time is wrapped into one cycle so the particles loop. A maxtime of 0 skips the
			// modulo, which would otherwise divide by zero.
			if(maxtime != 0)
				time %= this.maxtime;

			effect.CurrentTechnique = effect.Techniques["Particle"];

			effect.Parameters["World"].SetValue(Matrix.CreateTranslation(pos.Convert));
			effect.Parameters["View"].SetValue(mapping.GetView());
			effect.Parameters["Projection"].SetValue(Global.projection);

			effect.Parameters["Texture"].SetValue(tex);

			effect.Parameters["Scale"].SetValue((float)scale / 0x10000);

			effect.Parameters["Time"].SetValue(time);
			effect.Parameters["MaxTime"].SetValue(maxtime);
			effect.Parameters["ChangeTime"].SetValue(changetime);

			effect.Parameters["Alpha"].SetValue(alpha);

			effect.Parameters["FadeInTime"].SetValue(fadeintime);
			effect.Parameters["FadeOutTime"].SetValue(fadeouttime);
			effect.Parameters["StopTime"].SetValue(stoptime);

			effect.Parameters["Starting"].SetValue(starting);

			foreach(EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				Global.graphics.GraphicsDevice.SetVertexBuffer(pointbuf);
				Global.graphics.GraphicsDevice.Indices = indexbuf;
				Global.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, partcount * 6, 0, partcount * 2);
				Global.graphics.GraphicsDevice.SetVertexBuffer(null);
				Global.graphics.GraphicsDevice.Indices = null;
			}
		}
	}

	class Barrier : GameObject
	{
		public Barrier(BinaryReader reader)
			: base(reader)
		{
			info[0].tex = ContentStore.Objects.barrier[0];
			// Zero width: the barrier is a vertical line 4 units tall that the player passes through.
			info[0].size = new Vector(0, 0x40000);
			flags |= Flags.Foreground;
			Init();
		}
	}
}

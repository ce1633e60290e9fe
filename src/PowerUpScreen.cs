/*
 * Plays a two-phase full-screen power-up animation with spinning title text and falling dust.
 * Reset must run before Update and Render, because Update needs slideon to be set. Each phase
 * lasts 100 Update calls. In the first, SlideOn slides two halves of the background together and
 * spawns dust when they hit. In the second, FallAway breaks the picture into tumbling tiles while
 * the text fades. Both phase objects share one BasicEffect, and each phase's constructor sets its
 * matrices. Once both phases are null, Update and Render do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	static class PowerUpScreen
	{
		/// <summary>
		/// Created in the static initialiser, so the graphics device must exist before this class
		/// is first touched.
		/// </summary>
		static SpriteBatch batch = new SpriteBatch(Global.graphics.GraphicsDevice);
		static BasicEffect effect = new BasicEffect(Global.graphics.GraphicsDevice);

		static SlideOn slideon = null;
		static FallAway fallaway = null;
		/// <summary>
		/// Ring buffer of dust structs. Unused slots stay inactive, so updating and rendering all
		/// 256 every frame is harmless.
		/// </summary>
		static Dust[] dust = new Dust[256];
		/// <summary>
		/// Next slot to reuse; it wraps, so the oldest dust is overwritten when more than 256 are
		/// spawned.
		/// </summary>
		static int nextdust;

		static int timer;
		static float textangle;
		static float textscale;
		static float textspeed;
		static float textalpha;

		//Setup drawing stuff
		static PowerUpScreen()
		{
			effect.Texture = ContentStore.PowerUpScreen.back;
			effect.TextureEnabled = true;
			effect.VertexColorEnabled = false;
			effect.LightingEnabled = true;
			effect.AmbientLightColor = new Vector3(0.5f);
			effect.DirectionalLight0.Enabled = true;
			effect.DirectionalLight0.DiffuseColor = new Vector3(0.8f);
			effect.DirectionalLight0.Direction = new Vector3(0.4f, -0.23f, -1f);
		}

		//Resets/Initializes
		public static void Reset()
		{
			slideon = new SlideOn(effect);
			fallaway = null;

			// Frame count for each phase.
			timer = 100;
			// The text starts turned a quarter turn and tiny, then spins and grows in through
			// UpdateText.
			textangle = MathHelper.PiOver2;
			textscale = 0.01f;
			textspeed = 0.2f;
			textalpha = 1f;
		}

		public static void Update()
		{
			if (slideon != null)
			{
				// Non-zero only on the frame the halves hit each other; the value is how many dust
				// particles to spawn.
				int newdust = slideon.Update();

				//New dust
				for (int i=0; i<newdust; i++)
					AddDust();


				if (--timer == 0)
				{
					slideon = null;
					fallaway = new FallAway(effect);
					
					timer = 100;
				}
			}
			else if (fallaway != null)
			{
				fallaway.Update();

				// Drops 0.05 per frame, so it reaches zero 20 frames into the 100-frame fall
				// phase.
				textalpha -= 0.05f;

				if (--timer == 0)
				{
					fallaway = null;
				}
			}
			else
				return; //All done

			// Dust and text keep animating through both phases.
			for(int i=0; i<dust.Length; i++)
				dust[i].Update();

			UpdateText();
		}

		static void UpdateText()
		{
			textangle = textangle + textspeed;
			
			// Exact equality works because textscale is set to exactly 1 below. After that, speed
			// is pulled toward angle 0 and damped by 0.9, a damped swing that settles upright.
			if (textscale == 1)
			{
				textspeed += -textangle * 0.1f;
				textspeed *= 0.9f;
			}
			else
			{
				// Grows 20% per frame from 0.01: 0.01*1.2^26 ≈ 1.14, so the text reaches full size
				// on the 26th call.
				textscale *= 1.2f;
				if (textscale > 1)
				{
					textscale = 1;
					// Brings the angle built up while spinning into -π..π, so the swing toward 0
					// takes the short way.
					textangle = MathHelper.WrapAngle(textangle);
				}
			}
		}

		static void AddDust()
		{
			// Relies on slideon, so dust can only be added during the slide phase, which is the
			// only caller.
			Vector2 pos = slideon.RndDustPos();
			dust[nextdust].Start(pos);

			if (++nextdust == dust.Length)
				nextdust = 0;
		}

		public static void Render()
		{
			if (slideon != null)
				slideon.Render();
			else if (fallaway != null)
				fallaway.Render();
			else
				return; //All done

			// The dust and text are drawn in screen space over whichever 3D phase has just been
			// rendered.
			batch.Begin();

			for (int i=0; i<dust.Length; i++)
				dust[i].Render(batch);

			//Background circle
			Texture2D tex = ContentStore.PowerUpScreen.textback;
			Vector2 origin = new Vector2(tex.Width /2, tex.Height /2);
			// The backing circle uses 60% of the text's alpha.
			Color colour = new Color(textalpha * 0.6f, textalpha * 0.6f, textalpha * 0.6f, textalpha * 0.6f);
			batch.Draw(tex, Global.centreScreen, null, colour, 0, origin, textscale * Global.ScreenScaleF, SpriteEffects.None, 0);

			//Power Up text
			tex = ContentStore.PowerUpScreen.text;
			origin = new Vector2(tex.Width /2, tex.Height /2);
			colour = new Color(textalpha, textalpha, textalpha, textalpha);
			batch.Draw(tex, Global.centreScreen, null, colour, textangle, origin, textscale * Global.ScreenScaleF, SpriteEffects.None, 0);

			batch.End();
		}

		// ===============================================
		// Slide In class
		class SlideOn
		{
			BasicEffect effect;
			VertexPositionNormalTexture[] verts;

			float offset;
			float speed;

			public SlideOn(BasicEffect effect)
			{
				this.effect = effect;

				// Identity matrices put vertex positions straight into clip space, where -1..1
				// covers the screen.
				effect.Projection = Matrix.Identity;
				effect.View = Matrix.Identity;
				effect.World = Matrix.Identity;

				// Two triangles split the texture along its diagonal: vertices 0-2 are the
				// upper-left half and 3-5 the lower-right half.
				verts = new VertexPositionNormalTexture[6];
				verts[0].TextureCoordinate = new Vector2(0, 0);
				verts[1].TextureCoordinate = new Vector2(1, 0);
				verts[2].TextureCoordinate = new Vector2(0, 1);
				verts[3].TextureCoordinate = new Vector2(1, 0);
				verts[4].TextureCoordinate = new Vector2(1, 1);
				verts[5].TextureCoordinate = new Vector2(0, 1);

				for (int i=0; i<6; i++)
					verts[i].Normal = Vector3.Backward;

				// Render shifts the first half by offset and the second by -offset, so at -2 both
				// are fully off screen at opposite corners and at 0 they meet.
				offset = -2;
				speed = 0.1f;
			}

			public int Update()
			{
				// The halves speed up by 0.002 each frame. When they pass 0 they snap to it and
				// bounce back with 30% of the speed reversed. An impact speed of 0.2 leaves speed
				// -0.06 and spawns 300 dust. Each later impact is weaker.
				if ((offset += speed) > 0)
				{
					offset = 0;
					speed = -speed * 0.3f;

					//Dust!!
					return (int)(-speed * 5000);
				}
				else
					speed += 0.002f;

				return 0;
			}


			public Vector2 RndDustPos()
			{
				// Picks a point along the meeting edge. With offset 0, pos is in 0..1 and maps
				// from the bottom-left corner (0) to the top-right corner (1) of the screen.
				// Flipping half the time spreads the points from both ends.
				float pos = (2 + offset) * Global.RndFloat() / 2f;

				if (Global.rnd.Next(2) == 0)
					pos = 1 - pos;

				//pos is between 0 -> 1
				return new Vector2(pos * Global.screenWidth, (1-pos) * Global.screenHeight);
			}

			public void Render()
			{
				// Corners of the first half move with +offset and those of the second half with
				// -offset.
				verts[0].Position = new Vector3(-1 + offset, 1 + offset, 0);
				verts[1].Position = new Vector3(1 + offset, 1 + offset, 0);
				verts[2].Position = new Vector3(-1 + offset, -1 + offset, 0);
				verts[3].Position = new Vector3(1 - offset, 1 - offset, 0);
				verts[4].Position = new Vector3(1 - offset, -1 - offset, 0);
				verts[5].Position = new Vector3(-1 - offset, -1 - offset, 0);

				foreach (EffectPass pass in effect.CurrentTechnique.Passes)
				{
					pass.Apply();
					Global.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, verts, 0, 2);
				}
			}
		}

		// ===============================================
		// Falling tile class
		class FallAway
		{
			const int XSPLIT = 16;
			const int YSPLIT = 9;

			BasicEffect effect;
			VertexPositionNormalTexture[] verts;
			short[] indices;
			Tile[] tiles;

			int time;

			public FallAway(BasicEffect effect)
			{
				this.effect = effect;

				// Width 0.5 at near distance 1 gives a visible width of 1 at depth 2. That matches
				// the -0.5..0.5 tile grid placed at z=-2, so the tiles fill the screen at first.
				effect.Projection = Matrix.CreatePerspective(0.5f, 0.5f, 1f, 100);
				effect.View = Matrix.CreateLookAt(Vector3.Zero, new Vector3(0, 0, -100), new Vector3(0, 1, 0));
				effect.World = Matrix.Identity;

				// Each tile uses 4 vertices and 6 indices; 16x9 tiles need at most index 575,
				// which fits in a short.
				verts = new VertexPositionNormalTexture[XSPLIT * YSPLIT * 4];
				indices = new short[XSPLIT * YSPLIT * 6];
				tiles = new Tile[XSPLIT * YSPLIT];

				for (int y=0; y<YSPLIT; y++)
					for (int x=0; x<XSPLIT; x++)
					{
						Vector2 gap = new Vector2(1f / XSPLIT, 1f / YSPLIT);
						Vector2 texpos = new Vector2(x * gap.X, y * gap.Y);
						int tile = y * XSPLIT + x;

						verts[tile*4 + 0].TextureCoordinate = texpos + new Vector2(0, 0);
						verts[tile*4 + 1].TextureCoordinate = texpos + new Vector2(gap.X, 0);
						verts[tile*4 + 2].TextureCoordinate = texpos + new Vector2(0, gap.Y);
						verts[tile*4 + 3].TextureCoordinate = texpos + new Vector2(gap.X, gap.Y);

						indices[tile * 6 + 0] = (short)(tile * 4 + 0);
						indices[tile * 6 + 1] = (short)(tile * 4 + 1);
						indices[tile * 6 + 2] = (short)(tile * 4 + 2);
						indices[tile * 6 + 3] = (short)(tile * 4 + 1);
						indices[tile * 6 + 4] = (short)(tile * 4 + 3);
						indices[tile * 6 + 5] = (short)(tile * 4 + 2);

						// Top-left corner of the tile in view space, with y flipped because
						// texture v grows downward; the tile's centre is half a gap further in.
						Vector2 pos = new Vector2(x * gap.X - 0.5f, 0.5f - y * gap.Y);
						tiles[tile] = new Tile(pos + new Vector2(gap.X, -gap.Y) / 2, gap / 2);
					}
			}

			public void Update()
			{
				time++;
			}

			public void Render()
			{
				for (int y=0; y<YSPLIT; y++)
					for (int x=0; x<XSPLIT; x++)
					{
						int tile = y * XSPLIT + x;
						// Vertex positions are rebuilt from the tile's start state and time every
						// frame, not moved step by step.
						tiles[tile].SetPos(verts, tile * 4, time);
					}

				foreach (EffectPass pass in effect.CurrentTechnique.Passes)
				{
					pass.Apply();
					Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, verts, 0, verts.Length, indices, 0, indices.Length /3);
				}
			}

			//Individual tiles

			struct Tile
			{
				Vector3 startpos;
				Vector3 startspeed;
				Vector3 rotate;
				Vector2 size;
				
				public Tile(Vector2 startpos, Vector2 size)
				{
					// Depth -2 is where the projection above shows the grid at exactly screen
					// size.
					this.startpos = new Vector3(startpos, -2);

					startspeed = new Vector3();
					startspeed.X = (Global.RndFloat() - 0.5f) * 0.01f;
					// Always upward at 0.01..0.02. Against the gravity of 0.001 in SetPos, each
					// tile rises for 10 to 20 frames before falling.
					startspeed.Y = 0.01f + Global.RndFloat() * 0.01f;
					startspeed.Z = (Global.RndFloat() - 0.5f) * 0.01f;

					rotate = new Vector3();
					rotate.X = (Global.RndFloat() - 0.5f) * 0.04f;
					rotate.Y = (Global.RndFloat() - 0.5f) * 0.04f;
					rotate.Z = (Global.RndFloat() - 0.5f) * 0.04f;

					this.size = size;
				}

				public void SetPos(VertexPositionNormalTexture[] verts, int id, int time)
				{
					//4 verts
					verts[id + 0].Position = new Vector3(-size.X, size.Y, 0);
					verts[id + 1].Position = new Vector3(size.X, size.Y, 0);
					verts[id + 2].Position = new Vector3(-size.X, -size.Y, 0);
					verts[id + 3].Position = new Vector3(size.X, -size.Y, 0);

					// The rotation angles grow linearly with time, so each tile spins at a
					// constant rate about all three axes.
					Matrix rot = Matrix.CreateRotationX(rotate.X * time);
					rot *= Matrix.CreateRotationY(rotate.Y * time);
					rot *= Matrix.CreateRotationZ(rotate.Z * time);

					Vector3 gravity = new Vector3(0, -0.001f, 0);

					for (int i=0; i<4; i++)
					{
						verts[id + i].Position = Vector3.Transform(verts[id + i].Position, rot);
						verts[id + i].Position = verts[id + i].Position + startpos;
						// Position at time t is start + v·t + ½·g·t².
						verts[id + i].Position = verts[id + i].Position + startspeed * time + 0.5f * gravity * time * time;
					}

					//Flat normals
					Vector3 vec1 = verts[id + 2].Position - verts[id].Position;
					Vector3 vec2 = verts[id + 1].Position - verts[id].Position;
					Vector3 normal = Vector3.Cross(vec1, vec2);

					for (int i=0; i<4; i++)
						verts[id + i].Normal = normal;
				}
			}
		}

		// ===============================================
		// Dust class

		struct Dust
		{
			Vector2 pos;
			Vector2 vector;
			float frame;
			float framechange;
			float angle;
			float anglechange;
			bool active;

			public void Start(Vector2 pos)
			{
				this.pos = pos;
				// Sideways speed is -1.5..1.5 pixels per frame; Update then adds 0.1 per frame
				// downward.
				vector.X = 3 * (Global.RndFloat() - 0.5f);
				vector.Y = 0;
				frame = 0;
				// Each animation frame lasts 6 to 10 updates; the particle turns inactive after
				// its last texture frame.
				framechange = 1f / (6 + 4 * Global.RndFloat());
				angle = MathHelper.TwoPi * Global.RndFloat();
				anglechange = 0.1f * (Global.RndFloat() - 0.5f);
				active = true;
			}


			public void Update()
			{
				vector.Y += 0.1f;
				pos += vector;
				angle += anglechange;
				frame += framechange;
				if ((int)frame >= ContentStore.Objects.dust.Length)
					active = false;
			}

			public void Render(SpriteBatch batch)
			{
				if (active)
				{
					GameTex tex = ContentStore.Objects.dust[(int)frame];
					// Drawn at 20% alpha so overlapping dust builds up gradually.
					tex.Draw(batch, pos, new Color(1, 1, 1, 0.2f), angle, tex.Centre, 1, SpriteEffects.None, 0);
				}
			}
		}
	}
}

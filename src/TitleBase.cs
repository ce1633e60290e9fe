/*
 * Draws the animated title background shared with Title. It shows a backdrop, then 32 haze sprites
 * drawn additively, then 4 holes whose positions and sizes feed the title effect, which renders
 * the front texture through ScreenBuffer, then the version number. Update moves every drifter one
 * step. Each drifter's velocity eases toward a random target, rebounds at the screen edges and now
 * and then takes a new target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpriteSheetRuntime;

namespace Gateways
{
	class TitleBase : IScene
	{

		/// <summary>
		/// Runs once for the type before the first instance, setting the technique and screen size
		/// that Draw relies on.
		/// </summary>
		static TitleBase()
		{
			Effect effect = ContentStore.Effects.title;
			effect.CurrentTechnique = effect.Techniques["Title"];
			effect.Parameters["ScreenSize"].SetValue(Global.ScreenSize());
		}

		public TitleBase()
		{
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);

			// Load haze
			haze = new Haze[32];
			for(int i=0; i<haze.Length; i++)
			{
				haze[i] = new Haze(0.5f, 2.0f, 0.02f);
			}

			// Load holes
			holes = new Hole[4];
			for(int i=0; i<holes.Length; i++)
			{
				holes[i] = new Hole(2.0f, 6.0f, 0.05f);
			}
			// Reused on every Draw, with one x, y and size entry per hole.
			holeinfo = new Vector3[holes.Length];
		}

		public virtual SceneChange Update()
		{
			for(int i=0; i<haze.Length; i++)
			{
				haze[i].Update();
			}

			for(int i=0; i<holes.Length; i++)
			{
				holes[i].Update();
			}

			return SceneChange.None;
		}

		public virtual void Draw()
		{
			// Draw background
			batch.Begin();
			batch.Draw(ContentStore.Title.back, Global.ScreenRect, null, Color.White);
			batch.End();

			// Draw hazes
			batch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
			for(int i=0; i<haze.Length; i++)
			{
				haze[i].Render(batch);
			}
			batch.End();

			// Draw holes
			Effect effect = ContentStore.Effects.title;
			for(int i=0; i<holes.Length; i++)
			{
				// Size already includes the screen scale.
				holeinfo[i] = new Vector3(holes[i].Pos, holes[i].Size);
			}
			effect.Parameters["HoleInfo"].SetValue(holeinfo);
			effect.Parameters["Texture"].SetValue(ContentStore.Title.front);
			effect.CurrentTechnique.Passes[0].Apply();
			ScreenBuffer.Render();

			// Draw version number
			batch.Begin();
			// The minor version is padded to two digits after the major number.
			string version = "v" + VersionInfo.MajorVersion + "." + VersionInfo.MinorVersion.ToString("00");
			float edge = Global.ScreenScaleF * 100;
			Vector2 pos = new Vector2(edge, Global.screenHeight - edge);
			// A black copy offset by 2 pixels is drawn first, then white on top, giving a drop
			// shadow.
			TextMan.DrawText(Global.gamefont, batch, version, pos + new Vector2(2, 2), Color.Black, 0.0f, 0.3f * Global.ScreenScaleF, TextMan.DrawFlags.VerBottom);
			TextMan.DrawText(Global.gamefont, batch, version, pos, Color.White, 0.0f, 0.3f * Global.ScreenScaleF, TextMan.DrawFlags.VerBottom);
			batch.End();
		}

		private class Drifter
		{
			public Drifter(float minspeed, float maxspeed, float changespeed)
			{
				// Find location
				pos.X = Global.RndFloat() * Global.screenWidth;
				pos.Y = Global.RndFloat() * Global.screenHeight;

				// Speed of direction changes
				this.minspeed = minspeed;
				this.maxspeed = maxspeed;
				this.changespeed = changespeed;

				// Find speed and direction
				NewDirection();
				// The starting velocity equals the first target, so a drifter moves at full speed
				// from its first update.
				vector = target;
			}

			public Vector2 Pos
			{
				get { return pos; }
			}

			public virtual void Update()
			{
				// Accellerate
				if(vector.X < target.X)
				{
					// Each axis eases toward the target by changespeed per update and is clamped
					// so it never overshoots. With vector.X 1.0, target.X 1.03 and changespeed
					// 0.02, X becomes 1.02 and then 1.03.
					vector.X += changespeed;
					if(vector.X > target.X)
					{
						vector.X = target.X;
					}
				}
				if(vector.X > target.X)
				{
					vector.X -= changespeed;
					if(vector.X < target.X)
					{
						vector.X = target.X;
					}
				}
				if(vector.Y < target.Y)
				{
					vector.Y += changespeed;
					if(vector.Y > target.Y)
					{
						vector.Y = target.Y;
					}
				}
				if(vector.Y > target.Y)
				{
					vector.Y -= changespeed;
					if(vector.Y < target.Y)
					{
						vector.Y = target.Y;
					}
				}

				// Move hole
				pos += vector;

				// Rebound off sides of the screen
				if(pos.X > Global.screenWidth)
				{
					// The target flips along with the velocity; otherwise easing would steer the
					// drifter back into the edge.
					pos.X = Global.screenWidth;
					vector.X = -vector.X;
					target.X = -target.X;
				}
				if(pos.X < 0)
				{
					pos.X = 0;
					vector.X = -vector.X;
					target.X = -target.X;
				}
				if(pos.Y > Global.screenHeight)
				{
					pos.Y = Global.screenHeight;
					vector.Y = -vector.Y;
					target.Y = -target.Y;
				}
				if(pos.Y < 0)
				{
					pos.Y = 0;
					vector.Y = -vector.Y;
					target.Y = -target.Y;
				}

				// Randomly change direction
				if(Global.rnd.Next(64) == 14)
				{
					// A 1 in 64 chance on each update.
					NewDirection();
				}
			}

			private void NewDirection()
			{
				float angle = Global.RndFloat() * MathHelper.TwoPi;
				// The direction is uniform over a full turn, and the speed is uniform between
				// minspeed and maxspeed, scaled by the screen scale.
				float dist = minspeed + Global.RndFloat() * (maxspeed - minspeed);
				target = Global.AngleDistToVector(angle, dist * Global.ScreenScaleF);
			}

			protected Vector2 pos;
			protected Vector2 vector;
			protected Vector2 target;
			private float minspeed;
			private float maxspeed;
			private float changespeed;
		}

		private class Hole : Drifter
		{
			public Hole(float minspeed, float maxspeed, float changespeed)
				: base(minspeed, maxspeed, changespeed)
			{
				// The base size is 64 to 128, and Size scales it when read.
				size = 64 + Global.RndFloat() * 64;
			}

			public float Size
			{
				get { return size * Global.ScreenScaleF; }
			}

			private float size;
		}

		private class Haze : Drifter
		{
			public Haze(float minspeed, float maxspeed, float changespeed)
				: base(minspeed, maxspeed, changespeed)
			{
				angle = Global.RndFloat() * MathHelper.TwoPi;
				// Spins 0.005 to 0.01 radians per update, in a random direction.
				anglediff = 0.005f * (1 + Global.RndFloat());
				if(Global.rnd.Next(2) == 0) anglediff = -anglediff;
			}

			public override void Update()
			{
				base.Update();

				angle += anglediff;
			}

			public void Render(SpriteBatch batch)
			{
				Texture2D tex = ContentStore.Title.titlehaze;
				Vector2 origin = new Vector2(tex.Width / 2, tex.Height / 2);
				// Drawn centred and rotated at the drifter position; the caller must have begun
				// the batch.
				batch.Draw(tex, pos, null, Color.White, angle, origin, 1.0f, SpriteEffects.None, 0);
			}

			private float angle;
			private float anglediff;
		}

		protected SpriteBatch batch;
		private Haze[] haze;
		private Hole[] holes;
		private Vector3[] holeinfo;
	}
}

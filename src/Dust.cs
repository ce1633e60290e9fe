/*
 * Keeps a pool of sixteen dust particles. KickUp relaunches all of them together from one point,
 * and the owner's Update and Render calls then drive them. Each blob starts inactive. When started
 * it flies off with a random sideways offset, launch angle and speed, falls under a constant pull,
 * spins and fades, and switches itself off after 10 to 19 updates.
 */
namespace Gateways {
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;


	class Dust : GameObject {
		List<DustBlob> dust;

		
		public Dust() {
			dust = new List<DustBlob>();
			for (int i=0; i<16; i++) {
				dust.Add(new DustBlob());
			}
		}


		public void KickUp(Vector pos, int scale, Direction dirn) {
			for (int i=0; i<dust.Count; i++) {
				dust[i].Start(pos, scale, dirn);
			}
		}


		public override GameObject.UpdateAction Update() {
			for (int i=0; i<dust.Count; i++) {
				dust[i].Update();
			}
			return base.Update();
		}


		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time) {
			for (int i=0; i<dust.Count; i++) {
				dust[i].Render(batch, mapping, time);
			}
		}


		class DustBlob : GameObject {
			int lifespan;
			int time;
			float anglediff;

			public DustBlob() {
				info[0].tex = ContentStore.Objects.dust[Global.rnd.Next(4)];
				// Size is in 16.16 fixed point at 1/32 of the texture's pixel size, so a
				// 32-pixel-wide texture gives 65536.
				info[0].size = new Vector(info[0].tex.Width * (1<<16) / 32, info[0].tex.Height * (1<<16) / 32);

				flags |= Flags.Colour | Flags.SpriteBatch;
				flags &= ~Flags.Active;
					
				Init();
			}


			/// <summary>
			/// One random value drives three linked results: a sideways offset of up to 32768 units
			/// perpendicular to up, a launch angle in [-1, 1] radians, and a spin of the opposite
			/// sign. A blob thrown to one side therefore spins the other way. Speed is 3584 to
			/// 4607.
			/// </summary>
			public void Start(Vector pos, int scale, Direction up) {
				float rnd = Global.RndFloat() - 0.5f;	// [-0.5, +0.5]

				float angle = Global.AngleFromDirn(up);
				pos += Global.AngleDistToVector(angle + MathHelper.PiOver2, (int)(65536 * rnd));

				float launchangle = rnd * 2.0f;
				this.anglediff = -0.3f * rnd;

				info[main].pos = pos - Size / 2;
				info[main].scale = scale;
				info[main].angle = Global.RndFloat() * MathHelper.TwoPi;
				info[main].up = up;
				vector = Global.AngleDistToVector(launchangle, 3584 + Global.rnd.Next(1024));

				flags |= Flags.Active;
				lifespan = 10 + Global.rnd.Next(10);
				time = Global.gametime;
			}


			public override GameObject.UpdateAction Update() {
				if (!Active) {
					return UpdateAction.None;
				}

				vector.y += 128;
				info[main].angle += anglediff;

				Direction dirn;
				Move(Global.Map, out dirn);
				time++;

				// Brightness holds at 0.5, then fades linearly over the last ten updates; for
				// example, lifespan 5 gives 0.25.
				float col = 0.5f;
				if (lifespan < 10) {
					col = col * lifespan / 10.0f;
				}
				info[0].color = new Color(col, col, col, col);

				if (--lifespan == 0) {
					flags &= ~Flags.Active;
				}

				return base.Update();
			}


			public override void Render(SpriteBatch batch, Map.Mapping mapping, int time) {
				if (!Active) {
					return;
				}
				// A blob is drawn only when the caller's time equals its own counter, which starts
				// at Global.gametime in Start and gains one per Update.
				if (time == this.time) {
					for (int i=0; i<info.Length; i++) {
						info[i].Render(batch, mapping);
					}
				}
			}
 		}
	}
}

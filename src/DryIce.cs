/*
 * Steam drawn for a dry-ice prop. A static table holds 4 emitter variants for each position type,
 * shelf or table. Each instance picks a random variant and a random time offset, so pieces sharing
 * a variant animate out of step. Update plays a looping sound on each call. Render suspends the
 * caller's sprite batch while the particles are drawn.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gateways
{
	class DryIce : GameObject
	{
		enum PositionType { Shelf, Table, Count }

		static DryIcePart[,] dryice;
		int steamid;
		int timeoffset;
		PositionType postype;
		
		static DryIce()
		{
			// Count acts as the number of position types, so the table is 2 by 4.
			dryice = new DryIcePart[(int)PositionType.Count, 4];

			for (int steam = 0; steam < (int)PositionType.Count; steam++)
			{
				for (int i = 0; i < dryice.GetLength(1); i++)
				{
					dryice[steam, i] = new DryIcePart(ContentStore.Objects.dryice, 3, 2);
					if (steam == (int)PositionType.Shelf)
					{
						// Shelf emitters use a shorter fall and settle distance (26) than Table
						// emitters (36).
						dryice[steam, i].Create(600, 26.0f, 26.0f, 0.01f, 0.5f, 250);
					}
					else
					{
						dryice[steam, i].Create(600, 36.0f, 36.0f, 0.01f, 0.5f, 250);
					}
				}
			}
		}
		
		public DryIce(System.IO.BinaryReader reader) : base(reader)
		{
			info[0].size = new Vector(BIG_SCALE, BIG_SCALE);

			postype = (PositionType)reader.ReadInt32();
			steamid = Global.rnd.Next(dryice.GetLength(1));
			// The offset is drawn from within the emitter's cycle length and is added to the time
			// in Render.
			timeoffset = Global.rnd.Next(dryice[(int)postype, steamid].MaxTime);
			
			Init();
		}

		public override UpdateAction Update()
		{
			Global.soundman.PlaySound("Bubbling_Potion", Centre, info[main].scale);
			return UpdateAction.None;
		}
		
		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			// The caller's batch is ended around the particle draw, then restarted with alpha
			// blending and the global stencil state so later sprites keep drawing.
			batch.End();
			dryice[(int)postype, steamid].Draw(mapping, Centre, Scale, time + timeoffset);
			batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
				SamplerState.LinearClamp, Global.stencilstate, RasterizerState.CullCounterClockwise);
		}
		
		class DryIcePart : Particles
		{
			public DryIcePart(Texture2D tex, int texsplitx, int texsplity) :
					base(tex, texsplitx, texsplity)
			{
			}
			
			public void Create(int count, float falldist, float settledist, float fallaccel, float maxsidespeed, int time)
			{
				partcount = count;
				alpha = 0.1f;
				maxtime = time;
				
				minstartsize = 0.4f;
				maxstartsize = 0.6f;
				minendsize = 1.2f;
				maxendsize = 1.4f;
				
				fadeintime = 32;
				fadeouttime = 64;
				
				maxrotate = 0.05f;
				
				// Ticks to fall falldist from rest under fallaccel, sqrt(2*d/a). For Shelf this is
				// sqrt(2*26/0.01), which truncates to 72.
				changetime = (int)Math.Sqrt(2.0f * falldist / fallaccel);
				
				Init(delegate(ref Vector4 vector, ref Vector4 rotationtime, ref Vector2 sndvector)
				{
					float fallspeed = fallaccel * changetime;
					
					vector.X = Global.RndFloat() * maxsidespeed;
					vector.Y = 0.0f;
					if (Global.rnd.Next(2) == 0)
						vector.X = -vector.X;
					vector.Z = 0.0f;
					vector.W = fallaccel;
					
					float settle = settledist + 20.0f * (Global.RndFloat() - 0.5f);
					
					sndvector.X = 0.0f;
					// Deceleration that stops fallspeed within the settle distance, v*v/(2*d). For
					// Shelf, 0.72*0.72/(2*26) is about 0.00997. The settle distance is jittered by
					// up to 10 either way.
					sndvector.Y = -fallspeed * fallspeed / (2.0f * settle);
					
					rotationtime.Z = maxtime * Global.RndFloat();
					rotationtime.W = rotationtime.Z;

					return maxtime;
				});
			}
		} // class DryIcePart
	}
}

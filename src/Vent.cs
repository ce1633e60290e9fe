/*
 * Draws a steam plume at each vent from one of four particle systems that all vents share, built
 * once in the static constructor. Each vent picks one system and a random time offset, so vents
 * drawn at the same time show different phases.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class Vent : GameObject
	{
		static SteamPart[] steam;
		int steamid, timeoffset;

		class SteamPart : Particles
		{
			public SteamPart(Texture2D tex, int texsplitx, int texsplity) : base(tex, texsplitx, texsplity) { }

			/// <summary>
			/// For each particle, the callback picks a direction within 0.3 radians of π, a start
			/// speed, an end speed and a travel distance. It stores velocity and acceleration along
			/// that direction and returns the particle's lifetime. maxtime must be set before Init
			/// because the callback wraps the start and end times by it.
			/// </summary>
			public void Create(int count, float mindist, float maxdist, float minspeed, float maxspeed)
			{
				float minendspeed = 0.2f;
				float maxendspeed = 0.4f;
				float minangle = MathHelper.Pi - 0.3f;
				float maxangle = MathHelper.Pi + 0.3f;

				CreateCallback cb = (ref Vector4 vector, ref Vector4 rotationtime, ref Vector2 sndvector) =>
				{
					float angle = minangle + (maxangle - minangle) * Global.RndFloat();
					float speed = minspeed + (maxspeed - minspeed) * Global.RndFloat();
					float endspeed = minendspeed + (maxendspeed - minendspeed) * Global.RndFloat();
					float dist = mindist + (maxdist - mindist) * Global.RndFloat();

					float accel = Global.CalcAccel(speed, endspeed, dist);
					float t = Global.CalcTime(speed, endspeed, accel);

					vector.X = speed * (float)Math.Sin(angle);
					vector.Y = speed * (float)Math.Cos(angle);
					vector.Z = accel * (float)Math.Sin(angle);
					vector.W = accel * (float)Math.Cos(angle);

					// The start time is random in [0, maxtime), and the end time wraps around. For
					// example, maxtime 100, start 90 and t 30 give an end of 20.
					rotationtime.Z = maxtime * Global.RndFloat();
					rotationtime.W = (rotationtime.Z + t) % maxtime;

					return (int)t;
				};

				float slowaccel = Global.CalcAccel(minspeed, minendspeed, maxdist);
				maxtime = (int)Global.CalcTime(minspeed, minendspeed, slowaccel);

				partcount = count;
				alpha = 0.1f;
				fadeintime = 32;
				fadeouttime = 64;
				maxrotate = 0.05f;

				Init(cb);
				
			}
		}

		static Vent()
		{
			steam = new SteamPart[4];
			for (int i = 0; i < steam.Length; i++)
			{
			    // Each system gets its own base value between 100 and 150, which sets its distance
			    // range.
			    float speed = 100 + 50 * Global.RndFloat();
				steam[i] = new SteamPart(ContentStore.Objects.steam, 3, 2);
				// Distances fall between speed and 1.5 × speed.
				steam[i].Create(300, speed, speed * 1.50f, 0.4f, 0.8f);
			}
		}

		public Vent(System.IO.BinaryReader reader) : base(reader) 
		{
			info[0].size = new Vector(Global.GRIDSIZE, Global.GRIDSIZE);
			flags |= Flags.NoUpdate;
			steamid = Global.rnd.Next(steam.Length);
			// An offset in [0, MaxTime) that shifts this vent's phase when added to time in
			// Render.
			timeoffset = Global.rnd.Next(steam[steamid].MaxTime);
			Init();
		}

		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			// The particles are drawn outside the sprite batch, which is then restarted with the
			// same settings InfoBox uses.
			batch.End();
			steam[steamid].Draw(mapping, Centre, Scale, time + timeoffset);
			batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, Global.stencilstate, RasterizerState.CullCounterClockwise);
		}
	}
}

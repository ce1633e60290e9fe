/*
 * Pool of 64 orb-trail objects reused round-robin, where CreateNew restarts the next slot and
 * overwrites whatever it held. Each active swoosh advances its orb eight sub-steps per update
 * along a decelerating path from its start point. After EXPLODE_TIME it pulls the orb increasingly
 * toward the player. Each sub-step is written into a 64-entry ring buffer, and Render draws that
 * trail newest first, shortening it after the pull ends until the swoosh deactivates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class OrbSwoosh : GameObject
	{
		const int EXPLODE_TIME = 8 * 16;
		const int PLAYER_PULL_TIME = 384;
		const int UPDATES_PER_FRAME = 8;

		const int START_SPEED = 5 * 1024;
		const int ACCELLERATION = -16;


		static OrbSwoosh[] swooshes;
		static int next;


		static OrbSwoosh()
		{
			swooshes = new OrbSwoosh[64];
			next = 0;
			Clear();
		}

		public static void Clear()
		{
			for (int i = 0; i < swooshes.Length; i++)
			{
				swooshes[i] = new OrbSwoosh();
			}
		}

		public static OrbSwoosh CreateNew(Vector pos, float angle, int scale)
		{
			// The pre-increment means the first call uses slot 1, and slot 0 is reused only after
			// wrapping.
			if (++next == swooshes.Length)
			{
				next = 0;
			}
			swooshes[next].Start(pos, angle, scale);
			return swooshes[next];
		}

		public static void UpdateAll()
		{
			for (int i = 0; i < swooshes.Length; i++)
			{
				if (swooshes[i].Active)
				{
					swooshes[i].Update();
				}
			}
		}

		public static void RenderAll(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			for (int i = 0; i < swooshes.Length; i++)
			{
				if (swooshes[i].Active)
				{
					swooshes[i].Render(batch, mapping, time);
				}
			}
		}


		/// <summary>
		/// Eight updates' worth of sub-steps: 64 trail points.
		/// </summary>
		Vector[] positions = new Vector[8 * UPDATES_PER_FRAME];
		Vector startpos;
		int currentpos;
		float angle;
		int orbtime;


		public OrbSwoosh()
		{
			info[main].size = new Vector(16384, 16384);
			flags &= ~Flags.Active;
		}

		public void Start(Vector pos, float angle, int scale)
		{
			startpos = pos;
			info[main].pos = pos;
			info[main].scale = scale;
			this.angle = angle;
			flags |= Flags.Active;
			for (int i = 0; i < positions.Length; i++)
			{
				positions[i] = pos;
			}
			currentpos = 0;
			orbtime = 0;
		}

		public override UpdateAction Update()
		{
			if (orbtime < EXPLODE_TIME + PLAYER_PULL_TIME)
			{
				// Player movement over the last frame, interpolated per sub-step below so the pull
				// target moves smoothly.
				Vector playermove = Objects.player.Centre - Objects.player.PrevCentre;
				for (int i = 0; i < UPDATES_PER_FRAME; i++)
				{
					currentpos = GetNext(currentpos);
					positions[currentpos] = startpos;

					int orbdist;
					// Speed 5120 - 16t reaches zero at t = 320, where the distance 5120t - 8t² is
					// 819200 = 5120 * 160, so the else branch holds the orb at that furthest
					// point.
					if (START_SPEED + ACCELLERATION * orbtime > 0)
					{
						orbdist = START_SPEED * orbtime
							+ ACCELLERATION * orbtime * orbtime / 2;
					}
					else
					{
						orbdist = START_SPEED * 160;
					}
					orbdist = Global.LongMultiply(orbdist, info[main].scale);
					positions[currentpos] += Global.AngleDistToVector(angle,
						orbdist);

					if (orbtime > EXPLODE_TIME)
					{
						Vector oldplayerpos = Objects.player.PrevCentre + playermove * (i + 1) / UPDATES_PER_FRAME;
						Vector playerdiff = oldplayerpos - positions[currentpos];
						// time rises from 0 to 1 over the pull and is squared, so the pull starts
						// gently and puts the point on the player at the end.
						float time = (float)(orbtime - EXPLODE_TIME) / PLAYER_PULL_TIME;
						positions[currentpos] += playerdiff * (time * time);
					}

					orbtime++;
				}
			}
			else
			{
				// After the pull, orbtime keeps rising by 8 per update; Render drops that many
				// trail points, and the swoosh deactivates once all 64 are gone.
				if (orbtime >= EXPLODE_TIME + PLAYER_PULL_TIME + positions.Length)
				{
					flags &= ~Flags.Active;
				}
				orbtime += UPDATES_PER_FRAME;
			}

			return UpdateAction.None;
		}

		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			GameTex tex = ContentStore.Objects.orbswoosh[0];
			Vector2 origin = tex.Centre;

			int index = currentpos;
			int rendercount = positions.Length;
			if (orbtime >= EXPLODE_TIME + PLAYER_PULL_TIME)
			{
				// For example, orbtime 520 is 8 past the pull, so 56 points are drawn.
				rendercount -= orbtime - (EXPLODE_TIME + PLAYER_PULL_TIME);
			}
			while (rendercount-- > 0)
			{
				Vector2 pos = mapping.MapToScreen(positions[index], false);
				int scale = Global.LongMultiply(mapping.Scale, info[main].scale);
				tex.Draw(batch, pos, Color.White, 0.0f, origin, scale /
					65536f);

				// Walks backwards from the newest point to the oldest.
				index = GetPrev(index);
			}
		}

		int GetNext(int pos)
		{
			if (++pos == positions.Length)
			{
				pos = 0;
			}
			return pos;
		}

		int GetPrev(int pos)
		{
			if (pos-- == 0)
			{
				pos = positions.Length - 1;
			}
			return pos;
		}
	}
}

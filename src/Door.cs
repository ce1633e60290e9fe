/*
 * Door object that slides up when activated and back down when deactivated. Its position is worked
 * out purely from the time asked for. GetInfoAtTime recurses back to the most recent activation
 * change and animates from the position the door had at that moment, so a door that reverses
 * mid-motion carries on from where it was. Time 0 ends the recursion at startpos.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class Door : Activated
	{
		const int OPEN_TIME = 50; // time to open
		const int OPEN_DIST = 4 * BIG_SCALE;
		const int CLOSE_ACCELL = 1024;
		static int CLOSE_TIME; // time to close
		
		Vector startpos;
		
		static Door()
		{
			// Ticks needed to fall OPEN_DIST from rest at CLOSE_ACCELL, from d = a*t*t/2, giving
			// sqrt(2*d/a), written here as sqrt(2*d*a)/a; the integer division truncates the
			// result.
			CLOSE_TIME = (int)Math.Sqrt(2.0 * OPEN_DIST * CLOSE_ACCELL) / CLOSE_ACCELL;
		}
		
		public Door(System.IO.BinaryReader reader) : base(reader)
		{
			// doors are 5 blocks high and one block wide
			info[0].tex = ContentStore.Objects.door[0];
			info[0].size = new Vector(1 * BIG_SCALE, 5 * BIG_SCALE);
			// startpos is the closed position, and every open offset is measured upward from it.
			startpos = info[0].pos;

			//so it can block things
			flags |= Flags.Stencil | Flags.Solid | Flags.Blocking;

			// Left and Right pick alternate textures; any other direction keeps door[0].
			viewthrough = (Direction)reader.ReadInt32();

			if (viewthrough == Direction.Left)
			{
				info[0].tex = ContentStore.Objects.door[1];
			}

			if (viewthrough == Direction.Right)
			{
				info[0].tex = ContentStore.Objects.door[2];
			}

			Init();
		}
		
		protected override void GetInfoAtTime(int time, ref ObjectInfo[] info)
		{
			int distance = Global.LongMultiply(OPEN_DIST, Scale);
			
			if (time == 0)
			{
				info[main].pos = startpos;
				return;
			}
			
			if (IsActive(time))
			{
				int? lastinactive = LastInactive(time);
				// Sound plays only when the current game tick is being evaluated, so lookups of
				// earlier times stay silent.
				if (lastinactive != null && time == Global.gametime &&
					time == lastinactive.Value + 1)
				{
					Global.soundman.PlaySound("Door_Open", Centre, info[main].scale);
				}
				
				if (lastinactive != null && time - lastinactive.Value < OPEN_TIME)
				{
					// Linear rise from the position held at activation: 25 ticks in, the door has
					// risen 25/50 of the full distance, clamped at fully open.
					GetInfoAtTime(lastinactive.Value, ref info);
					info[main].pos.y -= Global.LongMultiply(Scale, OPEN_DIST) * (time - lastinactive.Value) / OPEN_TIME;
					if (info[main].pos.y < startpos.y - distance)
						info[main].pos.y = startpos.y - distance;
				}
				else
				{
					info[main].pos.y = startpos.y - distance;
				}
			}
			else
			{
				int? lastactive = LastActive(time);
				if (lastactive != null && time == Global.gametime &&
					time == lastactive.Value + 2)
				{
					Global.soundman.PlaySound("Door_Close", Centre, info[main].scale);
				}
				
				if (lastactive != null && time - lastactive.Value < CLOSE_TIME)
				{
					// Closing accelerates: the drop grows as CLOSE_ACCELL*t*t/2 from the position
					// held at deactivation, clamped at startpos.
					GetInfoAtTime(lastactive.Value, ref info);
					
					int t = time - lastactive.Value;
					info[main].pos.y += Global.LongMultiply(Scale, CLOSE_ACCELL * t*t/2);
					if (info[main].pos.y > startpos.y)
						info[main].pos.y = startpos.y;
				}
				else
				{
					info[main].pos.y = startpos.y;
				}
			}
		}
	}
}

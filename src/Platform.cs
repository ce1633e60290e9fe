using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Gateways
{
	/// <summary>
	/// A platform that moves back and forth along one axis while its activators allow, its phase
	/// driven by accumulated active time.
	/// </summary>
	class Platform : Activated
	{

		public Platform(BinaryReader reader) : base(reader)
		{
			info[0].tex = ContentStore.Objects.platform[0];
			info[0].size = new Vector(393216, 131072);

			startpos = info[0].pos;

			flags |= Flags.Solid | Flags.ActionBlock | Flags.NoInteract; 

			movetype = (MoveType)reader.ReadInt32();
			rangedist = reader.ReadInt32();
			changedist = reader.ReadInt32();
			speed = reader.ReadInt32();
			timeoffset = reader.ReadInt32();

			if(movetype == MoveType.Horizontal)
			{
				// The block area covers the whole travel range plus the turning distance on both
				// ends.
				blockarea = new Rectangle(info[0].pos.x - rangedist - changedist, info[0].pos.y,
					info[0].size.x + rangedist + 2 * changedist, info[0].size.y);
			}
			if(movetype == MoveType.Vertical)
			{
				blockarea = new Rectangle(info[0].pos.x, info[0].pos.y - rangedist - changedist,
					info[0].size.x, info[0].size.y + rangedist + 2 * changedist);
			}

			// Both phases are in ticks; speed 0x1000 with range 0x40000 gives rangetime 64.
			// changetime is the length of a half turn whose chord steps are speed.
			rangetime = rangedist / speed;
			changetime = (int)(MathHelper.Pi / Math.Asin(speed / (double)changedist));

			Init();
		}

		public static void ResetPlatforms()
		{
			// Motion history before basetime is ignored, so resetting restarts every platform from
			// its start offset.
			basetime = Global.gametime;
		}

		public override void PostUpdate()
		{
			// Block actions if the player is currently near enough
			Vector playerpos = Objects.player.Pos;
			Vector playerbot = playerpos + Objects.player.Size;
			if(playerbot.x >= blockarea.Left && playerpos.x <= blockarea.Right &&
				playerbot.y >= blockarea.Top && playerpos.y <= blockarea.Bottom)
			{
				BlockActionsBefore(Global.gametime);
			}

			base.PostUpdate();
		}

		protected override void GetInfoAtTime(int time, ref ObjectInfo[] info)
		{
			if(movetype == MoveType.Static)
			{
				// Static objects don't move
				info[main].pos = startpos;
				return;
			}

			// Find the offset caused by the active/inactive times of the activators
			int timeoff = GetOffsetAtTime(time);

			// Move with the period of the platform
			timeoff = FindOffsetPos(timeoffset + timeoff);

			// Make it a multiple of 4 so that the player is collidable on platform edges
			timeoff &= ~0x03;

			// Offset horizontally or vertically
			if(movetype == MoveType.Horizontal)
			{
				info[main].pos = new Vector(startpos.x + timeoff, startpos.y);
			}
			if(movetype == MoveType.Vertical)
			{
				info[main].pos = new Vector(startpos.x, startpos.y + timeoff);
			}
		}

		private int GetOffsetAtTime(int time)
		{
			if(time == basetime) return 0;

			if(IsActive(time))
			{
				// Get last inactive and move forward from there
				int? lastin = LastInactive(time);
				if(lastin != null)
				{
					// Active time before basetime is not counted, clamping the recursion.
					if(lastin.Value < basetime) lastin = basetime;
					int off = GetOffsetAtTime(lastin.Value);
					return off + (time - lastin.Value);
				}
				else
				{
					// Active all along: moving since basetime.
					return time - basetime;
				}
			}
			else
			{
				// Get last active and work backwards from there
				int? lastactive = LastActive(time);
				if(lastactive != null && lastactive.Value > basetime)
				{
					// Can track it to basetime since that is a valid time
					return GetOffsetAtTime(lastactive.Value);
				}
				else
				{
					// Not moving
					return 0;
				}
			}
		}

		private int FindOffsetPos(int time)
		{
			int period = 2 * (rangetime + changetime);
			while(time < 0) time += 16 * period;
			time %= period;

			// Range phase
			if(time < rangetime)
			{
				// Move to the right in range phase
				return (int)(-(long)rangedist * time / rangetime);
			}

			// Orbit up and around
			if(time < rangetime + changetime)
			{
				time -= rangetime;
				float angle = (float)Math.PI * time / changetime;
				int xoff = (int)(changedist * Math.Sin(angle));
				return -rangedist - xoff;
			}

			// Range phase
			if(time < 2 * rangetime + changetime)
			{
				// Move to the left in range phase
				time -= rangetime + changetime;
				return (int)(-rangedist + (long)rangedist * time / rangetime);
			}

			// Orbit down and around
			{
				time -= 2 * rangetime + changetime;
				float angle = (float)Math.PI * time / changetime;
				int xoff = (int)(changedist * Math.Sin(angle));
				return xoff;
			}
		}

		private enum MoveType
		{
			Static,
			Vertical,
			Horizontal
		}

		private static int basetime;

		private Vector startpos;
		private MoveType movetype;
		private int rangedist;
		private int changedist;
		private int speed;
		private int timeoffset;
		private int rangetime;
		private int changetime;
		private Rectangle blockarea;
	}

}

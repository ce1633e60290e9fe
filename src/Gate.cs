/*
 * Models a portal gate lying along a wall, and a block switch. Gate keeps a wall anchor and a copy
 * moved DIST_FROM_WALL off the wall, both in 16.16 fixed point (one tile is 0x10000). From these
 * two points it derives endpoints, tiles, side tests, crossings and box hits. Setting Open
 * restarts a damped spring that Update steps each frame to widen the drawn opening. BlockSwitch is
 * an Activator that plays a sound when its active state changes between ticks, and activates when
 * a player with the same Up collides with it.
 */
using System;

namespace Gateways
{
	/// <summary>
	/// Values are distinct powers of two; None is 0.
	/// </summary>
	public enum Direction
	{
		None=0, Up=1, Right=2, Down=4, Left=8
	}

	class Gate
	{
		/// <summary>
		/// One sixteenth of a tile in 16.16; the gate line sits this far from its wall anchor.
		/// </summary>
		public const int DIST_FROM_WALL = 0x1000;
		Vector wallpos;
		Vector pos;
		Direction dirn;
		int length;
		int? time;
		/// <summary>
		/// Opening animation: opendist is the opened fraction (0x10000 = fully open) and openmove
		/// is its per-frame velocity.
		/// </summary>
		int opendist, openmove;

		public Direction Dirn
		{
			get { return dirn; }
		}
		public int Length
		{
			get { return length; }
		}

		public bool Open
		{
			set
			{
				// The assigned value is ignored: any assignment restarts the opening from closed,
				// with an initial speed of 0x2000 (one eighth).
				opendist = 0;
				openmove = 0x10000>>3;
			}
		}
		public int? Time
		{
			get { return time; }
			set { time = value; }
		}

		public Gate(int x, int y, Direction dirn, int length)
		{
			// Whole tile coordinates shifted into 16.16 fixed point.
			pos = wallpos = new Vector(x << 16, y << 16);
			this.dirn = dirn;
			this.length = length;
			// Moves the gate line off the wall toward the side InFront reports as front.
			if (dirn == Direction.Up) pos.x -= DIST_FROM_WALL;
			if (dirn == Direction.Down) pos.x += DIST_FROM_WALL;
			if (dirn == Direction.Left) pos.y += DIST_FROM_WALL;
			if (dirn == Direction.Right) pos.y -= DIST_FROM_WALL;
		}
		public void Update()
		{
			// Damped spring toward fully open: the pull is 1/16 of the remaining distance, then
			// the velocity is scaled by 55000/65536 (about 0.84). From a fresh Open, openmove =
			// 8192 + 4096 = 12288, damped to 10312, so opendist becomes 10312; later steps
			// overshoot and oscillate before settling.
			openmove += (0x10000 - opendist) >> 4;

			openmove = (openmove * 55000) / 0x10000;
			opendist += openmove;
		}
		
		public Vector Centre
		{
			get
			{
				// length << 15 is half the length in 16.16, so this is the midpoint.
				return pos.MoveInDirection(dirn, length << 15);
			}
		}

		/// <summary>
		/// Returns the start, or the end length tiles along dirn, of either the wall line or the
		/// offset line. With view, both ends are pulled toward the middle by half the length times
		/// the unopened fraction. Example: length 4 and opendist 0x8000 give d = 4*0x8000/2 =
		/// 0x10000, one tile in from each end; at opendist 0 both ends meet at the centre.
		/// </summary>
		public Vector GetPos(bool start, bool wallpos, bool view)
		{
			Vector v;
			if (wallpos) v = this.wallpos;
			else v = pos;
			if (!start) v = v.MoveInDirection(dirn, length << 16);
			if (view)
			{
				int d = (length * (0x10000 - opendist)) / 2;
				if (start) v = v.MoveInDirection(dirn, d);
				else v = v.MoveInDirection(Global.Opposite(dirn), d);
			}
			return v;
		}
		public void GetTile(bool start, out int x, out int y)
		{
			Vector pos = GetPos(start, true, false);
			x = pos.MainX;
			y = pos.MainY;
			// Decrements in x and/or y pick a tile next to the chosen corner, depending on
			// direction and on which end is asked for.
			if (start)
			{
				if ((dirn == Direction.Up)||(dirn==Direction.Left)) y--;
				if ((dirn == Direction.Down)||(dirn==Direction.Left)) x--;
			}
			else
			{
				if ((dirn == Direction.Left)||(dirn==Direction.Down)) y--;
				if ((dirn == Direction.Right)||(dirn==Direction.Down)) x--;
			}
		}

		/// <summary>
		/// A point exactly on the line counts as behind; None returns true.
		/// </summary>
		public bool InFront(Vector pt)
		{
			if (dirn == Direction.Up) return pt.x < pos.x;
			if (dirn == Direction.Down) return pt.x > pos.x;
			if (dirn == Direction.Left) return pt.y > pos.y;
			if (dirn == Direction.Right) return pt.y < pos.y;
			return true;
		}

		/// <summary>
		/// True only when the segment meets the offset line and goes from the front side (or the
		/// line itself) to the back; crossing the other way returns false.
		/// </summary>
		public bool CheckCross(Vector p0, Vector p1)
		{
			Vector p2=GetPos(true,false, false);
			Vector p3=GetPos(false,false, false);
			if (Global.LineSegIntersect(p0, p1, p2, p3) == null) return false;
			if ((dirn == Direction.Up) && (p0.x <= pos.x) && (p1.x > pos.x)) return true;
			if ((dirn == Direction.Down) && (p0.x >= pos.x) && (p1.x < pos.x)) return true;
			if ((dirn == Direction.Left) && (p0.y >= pos.y) && (p1.y < pos.y)) return true;
			if ((dirn == Direction.Right) && (p0.y <= pos.y) && (p1.y > pos.y)) return true;
			return false;
		}

		/// <summary>
		/// The gate's fixed coordinate must lie strictly inside the box. Along the gate, without
		/// fullyin it is a hit if the box spans the whole segment or either box edge lies within
		/// it; with fullyin both edges must lie within the segment, inclusive.
		/// </summary>
		public bool Hit(Vector tl, Vector br, bool wallpos, bool fullyin)
		{
			Vector p0=GetPos(true, wallpos, false);
			Vector p1=GetPos(false, wallpos, false);
			bool tlinside, brinside;
			if ((Dirn == Direction.Up) || (Dirn == Direction.Down))
			{
				if ((p0.x <= tl.x) || (p0.x >= br.x)) return false;
				if (Dirn == Direction.Up)
				{
					// For Up these checks treat p1 as the low-y end and p0 as the high-y end.
					if ((tl.y <= p1.y) && (br.y >= p0.y) && (!fullyin)) return true;
					tlinside = (tl.y <= p0.y) && (!(tl.y < p1.y));
					brinside = (br.y <= p0.y) && (!(br.y < p1.y));
				}
				else
				{
					// For Down the roles flip: p0 is the low-y end.
					if ((tl.y <= p0.y) && (br.y >= p1.y) && (!fullyin)) return true;
					tlinside = (tl.y <= p1.y) && (!(tl.y < p0.y));
					brinside = (br.y <= p1.y) && (!(br.y < p0.y));
				}
			}
			else
			{
				if ((p0.y <= tl.y) || (p0.y >= br.y)) return false;
				if (Dirn == Direction.Left)
				{
					// For Left, p1 is the low-x end; for Right below, p0 is.
					if ((tl.x <= p1.x) && (br.x >= p0.x) && (!fullyin)) return true;
					tlinside = (tl.x <= p0.x) && (!(tl.x < p1.x));
					brinside = (br.x <= p0.x) && (!(br.x < p1.x));
				}
				else
				{
					if ((tl.x <= p0.x) && (br.x >= p1.x) && (!fullyin)) return true;
					tlinside = (tl.x <= p1.x) && (!(tl.x < p0.x));
					brinside = (br.x <= p1.x) && (!(br.x < p0.x));
				}
			}

			if (fullyin)
			{
				if (!tlinside) return false;
				if (!brinside) return false;
				return true;
			}
			else
			{
				if (tlinside) return true;
				if (brinside) return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the map exclusion area in tile units, length tiles along the gate and 4 deep, on
		/// the side away from the front. Example: an Up gate with anchor MainX 10, MainY 20 and
		/// length 3 gives x 10, y 17, width 4, height 3.
		/// </summary>
		public void Exclude()
		{
			if (dirn == Direction.Up)
				Global.Map.ExclusionArea = new Microsoft.Xna.Framework.Rectangle(
					wallpos.MainX, wallpos.MainY-length, 4, length);
			if (dirn == Direction.Down)
				Global.Map.ExclusionArea = new Microsoft.Xna.Framework.Rectangle(
					wallpos.MainX-4, wallpos.MainY, 4, length);
			if (dirn == Direction.Left)
				Global.Map.ExclusionArea = new Microsoft.Xna.Framework.Rectangle(
					wallpos.MainX-length, wallpos.MainY-4, length, 4);
			if (dirn == Direction.Right)
				Global.Map.ExclusionArea = new Microsoft.Xna.Framework.Rectangle(
					wallpos.MainX, wallpos.MainY, length, 4);
		}

		/// <summary>
		/// Same direction: walks anchor positions from gate's anchor minus this length to plus
		/// gate.length, so collinear gates that overlap or only touch clash. Example: anchor 10,
		/// gate.length 3, this length 2 checks 8 to 13 (3+2+1 steps). Perpendicular pairs call
		/// CheckCornerClash on the gate whose direction RotateRight maps the other's to, so one
		/// routine covers both orders.
		/// </summary>
		public bool CheckGateClash(Gate gate)
		{
			if (gate.dirn == dirn)
			{
				int px = gate.wallpos.MainX, py = gate.wallpos.MainY;
				Global.MoveInDirn(gate.dirn, ref px, ref py, -length);
				for (int i = 0; i < gate.length + length + 1; i++)
				{
					if ((px == this.wallpos.MainX) && (py == this.wallpos.MainY)) return true;
					Global.MoveInDirn(gate.dirn, ref px, ref py, 1);
				}
			}
			if (Global.RotateRight(gate.dirn) == dirn)
				return CheckCornerClash(gate);
			if (Global.RotateLeft(gate.dirn) == dirn)
				return gate.CheckCornerClash(this);

			return false;
		}
		/// <summary>
		/// Compares the other gate's start tile with three tiles near this gate's end tile: one
		/// step along each direction, two along gate.dirn plus one along dirn, and one along
		/// gate.dirn plus two along dirn.
		/// </summary>
		private bool CheckCornerClash(Gate gate)
		{
			int x0, y0, x1, y1;
			GetTile(false, out x0, out y0);
			gate.GetTile(true, out x1, out y1);
			Global.MoveInDirn(gate.dirn, ref x0, ref y0, 1);
			Global.MoveInDirn(dirn, ref x0, ref y0, 1);
			if ((x0 == x1) && (y0 == y1)) return true;
			Global.MoveInDirn(gate.dirn, ref x0, ref y0, 1);
			if ((x0 == x1) && (y0 == y1)) return true;
			Global.MoveInDirn(gate.dirn, ref x0, ref y0, -1);
			Global.MoveInDirn(dirn, ref x0, ref y0, 1);
			if ((x0 == x1) && (y0 == y1)) return true;
			return false;
		}
	}


	class BlockSwitch : Activator
	{
		public BlockSwitch(System.IO.BinaryReader reader)
			: base(reader)
		{
			info[0].tex = ContentStore.Objects.blockswitch[0];
			// Two tiles square in 16.16.
			info[0].size = new Vector(0x20000, 0x20000);
			flags |= Flags.Solid|Flags.IgnoreObjects|Flags.AllSides|Flags.NoTouch|Flags.NoDecayTimeTravel;
			Init();
		}
		public override UpdateAction Update()
		{
			// Comparing now with the previous tick makes each sound play once per change.
			if (IsActive(Global.gametime) && (!IsActive(Global.gametime - 1)))
				Global.soundman.PlaySound("Switch_On", Centre, info[main].scale);
			if ((!IsActive(Global.gametime)) && (IsActive(Global.gametime - 1)))
				Global.soundman.PlaySound("Switch_Off", Centre, info[main].scale);
			return UpdateAction.None;
		}
		public override void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, int time)
		{
			int offset = 0;
			// Texture index: 0/1 for inactive/active normal switches, 2/3 for OneOff ones.
			if (switchtype == SwitchType.OneOff) offset = 2;
			if (IsActive(time))
				info[main].tex = ContentStore.Objects.blockswitch[offset + 1];
			else info[main].tex = ContentStore.Objects.blockswitch[offset];
			base.Render(batch, mapping, time);
		}
		public override bool Collide(GameObject obj, Vector pos, Vector size, Direction dirn, out int newpos)
		{
			if (base.Collide(obj, pos, size, dirn, out newpos))
			{
				// Only a player with the same Up activates it, but any collider is still blocked
				// because the base result is returned.
				if ((obj is Player) && (obj.Up==this.Up))
				{
					ActivateAt(Global.gametime);
				}
				return true;
			}
			return false;
		}
	}
}

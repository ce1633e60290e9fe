/*
 * Base class for map objects in a fixed-point world where BIG_SCALE units make one block. Each
 * object holds an array of ObjectInfo parts; `main` indexes the part whose position, size,
 * direction and scale drive movement and collision, and other parts are placed around it as
 * satellites. Move resolves horizontal, then vertical, collisions against solid objects and the
 * map. It then carries the object through any gateway its centre crossed, and, if the object is
 * solid, lets every object in the update list react through ObjMove. While time travel is on,
 * PostUpdate records per-part echoes that Render later draws, including views through gateways.
 * Subclasses must call Init after filling `info`, because Init sizes the buffer used to render
 * other times.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	abstract internal class GameObject
	{
		/// <summary>
		/// Scales are fixed-point in the same units: Render turns them into a float factor by
		/// dividing by 65536f.
		/// </summary>
		public const int BIG_SCALE = 65536;	// One block in map units

		/// <summary>
		/// Backed by long because NoInput (0x100000000) needs more than 32 bits.
		/// </summary>
		protected enum Flags : long
		{
			None			= 0,			// Nothing special
			OnSolid			= 0x01,			// The object is on a solid platform
			CanCrossGates	= 0x02,			// The object can cross time gates
			Active			= 0x04,			// The object should do stuff
			Solid			= 0x08,			// Other objects can do OnInteract
			ThroughWalls	= 0x10,			// The object can pass through walls
			Unmovable		= 0x20,			// Can't be moved by other objects
			Foreground		= 0x40,			// Rendered in map screen foreground
			KeepActive		= 0x80,			// Can't be deactivated
			ShowOnMap		= 0x100,		// Shown as on screen on map
			Light			= 0x200,		// Enlightens on map
			NoUpdate		= 0x400,		// Update called but no character/movable updates
			// Set by some objects but read nowhere
			Stencil			= 0x800,
			Blocking		= 0x1000,
			Colour			= 0x2000,
			SpriteBatch		= 0x4000,
			Transmittable	= 0x8000,
			HasAlpha		= 0x10000,
			CustomRender	= 0x20000,
			IgnoreObjects	= 0x40000,
			AllSides		= 0x80000,
			NoTouch			= 0x100000,
			NoDecayTimeTravel	= 0x200000,
			NoCollision		= 0x400000,
			NoInteract		= 0x800000,
			NoSatPos		= 0x1000000,
			MovingInFront	= 0x2000000,
			CheckSize		= 0x4000000,
			ActivateBySwarm	= 0x8000000,
			Unhittable		= 0x10000000,
			SeesAll			= 0x20000000,
			ActionBlock		= 0x40000000,
			IsPlayer		= 0x80000000,
			NoInput			= 0x100000000,
		}

		/// <summary>
		/// Result of Update; the base class only returns None.
		/// </summary>
		public enum UpdateAction
		{
			None = 0,
			Delete
		}

		/// <summary>
		/// One drawable part of an object. pos is the top-left corner in map units, since Centre
		/// adds half of Size to it. size is the extent before the direction swap and scaling done
		/// by AdjustSize.
		/// </summary>
		protected struct ObjectInfo
		{
			public GameTex tex;
			public Vector pos;
			public Vector size;
			public Direction up;
			public float angle;
			public int scale;
			public Vector2 origin;
			public bool fliphor;
			public Color color;

			/// <summary>
			/// Only the tint is set, because a default Color is fully transparent; every other
			/// field stays zero or null.
			/// </summary>
			public void Init()
			{
				color = Color.White;
			}

			public void Init(GameTex tex, Direction up, int scale, Vector pos, Vector size)
			{
				this.tex = tex;
				this.pos = pos;
				this.size = size;
				this.up = up;
				this.scale = scale;
				color = Color.White;
			}

			/// <summary>
			/// The extra angle plus the rotation implied by the up direction. Rendering and
			/// satellite placement use this sum.
			/// </summary>
			public float ActualAngle
			{
				get
				{
					float diragl = Global.AngleFromDirn(up);		// Angle for rotations
					return angle + diragl;
				}
			}

			/// <summary>
			/// Maps a point given in part-local fractions, where 65536 spans the full width or
			/// height, into map units. Each quarter turn maps (x, y) to (65536 - y, x) inside the
			/// unit square, so one turn sends (0, 16384) to (49152, 0). The result is then scaled
			/// by the direction-adjusted Size and offset from pos.
			/// </summary>
			public Vector GetPos(Vector objpos)
			{
				// Get actual position
				Vector size = Size();

				int r = Global.DirnAsValue(up);
				while (r-- > 0)
				{
					int tmp = objpos.x;
					objpos.x = 65536 - objpos.y;
					objpos.y = tmp;
				}

				objpos.x = Global.LongMultiply(size.x, objpos.x);
				objpos.y = Global.LongMultiply(size.y, objpos.y);

				return pos + objpos;
			}

			/// <summary>
			/// The offset is rotated by ActualAngle, scaled by the part's scale, and added to
			/// refpt. GetLocalPt in the outer class applies the inverse steps.
			/// </summary>
			public Vector GetSatellitePt(Vector refpt, Vector pos)
			{
				// Get point relative to the origin
				pos = pos.Rotate(ActualAngle);

				// Get actual position
				return refpt + pos.LongMultiply(scale);
			}

			// Adjusts the size for direction
			private Vector AdjustSize(Vector size)
			{
				// A part facing Left or Right lies sideways, so width and height swap. For
				// example, size (65536, 131072) with up Left gives (131072, 65536) before scaling.
				Vector ret;

				if (up == Direction.Left || up == Direction.Right)
				{
					ret.x = size.y;
					ret.y = size.x;
				}
				else
				{
					ret.x = size.x;
					ret.y = size.y;
				}

				if (scale != Vector.One)
					ret = ret.LongMultiply(scale);

				return ret;
			}

			public Vector Size()
			{
				return AdjustSize(size);
			}

			public Vector Centre()
			{
				return pos + Size() / 2;
			}

			/// <summary>
			/// Draws nothing without a texture. The texture is drawn centred on the part's centre,
			/// and is skipped when that centre maps more than 256 pixels outside the screen. The
			/// map zoom and the part scale are combined in fixed point, then converted to a float
			/// factor.
			/// </summary>
			public void Render(SpriteBatch batch, Map.Mapping mapping)
			{
				if (tex == null) return;

				Vector spos = pos + Size() / 2;

				Vector2 realpos = mapping.MapToScreen(spos, false);

				SpriteEffects flip = SpriteEffects.None;
							
				if (realpos.X < -256 || realpos.X > Global.screenWidth + 256 || realpos.Y < -256 || realpos.Y > Global.screenHeight + 256)
					return;

				int rscale = Global.LongMultiply(mapping.Scale, scale);

				float diragl = Global.AngleFromDirn(up);		// Angle for direction
				float totl = diragl + angle;					// Angle for rendering

				if (fliphor)
					flip = SpriteEffects.FlipHorizontally;

				tex.Draw(batch, realpos, color, mapping.Angle + totl, origin, rscale / 65536f, flip, 0); 
			}

			/// <summary>
			/// Top-left corner of the drawn texture in map units. The pixel distance from the
			/// origin to the texture edges is picked per direction, because a rotated texture swaps
			/// its axes. That distance is converted at 2048 map units per pixel, times the scale.
			/// For example, origin (16, 16), up Up and scale 65536 give 32768, half a block, to the
			/// left of and above the centre.
			/// </summary>
			public Vector TexTl
			{
				get
				{
					Vector ret = Centre();

					Vector2 toponedge = Vector2.Zero;

					if (up == Direction.Up)
						toponedge = new Vector2(origin.X, origin.Y);
					if (up == Direction.Down)
						toponedge = new Vector2(tex.Width - origin.X, tex.Height - origin.Y);
					if (up == Direction.Left)
						toponedge = new Vector2(origin.Y, tex.Width - origin.X);
					if (up == Direction.Right)
						toponedge = new Vector2(tex.Height - origin.Y, origin.X);

					toponedge *= 2048f * (scale / 65536f);

					return ret - (Vector)toponedge;
				}
			}

			/// <summary>
			/// Mirror of TexTl: the distances run from the origin to the opposite texture edges and
			/// are added to the centre.
			/// </summary>
			public Vector TexBr
			{
				get
				{
					Vector ret = Centre();

					Vector2 toponedge = Vector2.Zero;

					if (up == Direction.Up)
						toponedge = new Vector2(tex.Width - origin.X, tex.Height - origin.Y);
					if (up == Direction.Down)
						toponedge = new Vector2(origin.X, origin.Y);
					if (up == Direction.Left)
						toponedge = new Vector2(tex.Height - origin.Y, origin.X);
					if (up == Direction.Right)
						toponedge = new Vector2(origin.Y, tex.Width - origin.X);

					toponedge *= 2048f * (scale / 65536f);

					return ret + (Vector)toponedge;
				}
			}
		}

		protected enum EchoType
		{
			Past,
			Future
		}

		/// <summary>
		/// One unbroken run of snapshots, one per tick from starttime onward. The struct holds a
		/// reference to its list, so copies of a PastEcho share the same snapshots.
		/// </summary>
		protected struct PastEcho
		{
			int starttime;
			List<ObjectInfo> echoes;

			public PastEcho(int starttime)
			{
				this.starttime = starttime;
				this.echoes = new List<ObjectInfo>();
			}

			/// <summary>
			/// True when time is exactly the tick after the last snapshot. For example, starttime
			/// 100 with three snapshots (100 to 102) joins at 103.
			/// </summary>
			public bool Joins(int time)
			{
				return starttime + echoes.Count == time;
			}

			public void Add(ObjectInfo info)
			{
				echoes.Add(info);
			}

			/// <summary>
			/// The index is the tick offset into the run. When excludelast is set, the run's final
			/// snapshot is refused. Whenever false is returned, info is left unchanged.
			/// </summary>
			public bool GetAtTime(int time, ref ObjectInfo info, bool excludelast)
			{
				int i = time - starttime;

				if (i == echoes.Count - 1)
					if (excludelast)
						return false;

				if (i >= 0 && i < echoes.Count)
				{
					info = echoes[i];
					return true;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Read as the first Int32 of saved data.
		/// </summary>
		protected int id;
		protected ObjectType type;
		/// <summary>
		/// New objects start active and cannot be pushed by other objects.
		/// </summary>
		protected Flags flags = Flags.Active | Flags.Unmovable;
		/// <summary>
		/// One list of echo runs per part, indexed like `info`. It is null whenever time travel is
		/// off.
		/// </summary>
		protected List<PastEcho>[] pastechoes;
		/// <summary>
		/// Velocity stored before direction rotation and scaling; ActualVector converts it to and
		/// from map movement.
		/// </summary>
		protected Vector vector;
		protected ObjectInfo[] info;
		/// <summary>
		/// Both constructors leave this at its default of 0.
		/// </summary>
		protected int main; // The index of the main object info
		protected Direction viewthrough = Direction.None; // Sets edges of map for raytracing
		protected Vector lastpos; // Only is correct after PostUpdate call
		/// <summary>
		/// Platform displacement applied while carried; it is reset to zero on leaving the
		/// platform.
		/// </summary>
		protected Vector lastplatmove;
		/// <summary>
		/// Buffer with the same length as `info`, created by Init and filled by GetInfoAtTime for
		/// times other than now.
		/// </summary>
		protected ObjectInfo[] tempinfo;
		/// <summary>
		/// Game tick of the last Update that ran the position fetch; used to detect consecutive
		/// ticks.
		/// </summary>
		int lasttime;
		/// <summary>
		/// The solid object currently carrying this one, set and cleared by ObjMove.
		/// </summary>
		GameObject onplatform;
		int inactivechecktime;

		protected ObjectInfo echo;					// Needed as a temporary buffer for echo
		protected ObjectInfo otherecho;				// Needed as a temporary buffer for other side of gateway

		public int Id
		{
			get { return id; }
		}

		public ObjectType Type
		{
			get { return type; }
			set { type = value; }
		}

		public int InactiveCheckTime
		{
			get { return inactivechecktime; }
			set { inactivechecktime = value; }
		}

		public Vector Pos
		{ 
			get { return info[main].pos; }
		}

		public Vector LastPos
		{
			get { return lastpos; }
		}

		/// <summary>
		/// Objects without CanCrossGates are asked for their position at that time through
		/// GetInfoAtTime, which needs tempinfo from Init. Other objects return their current
		/// position.
		/// </summary>
		public Vector PosAtTime(int time)
		{
			// Get pos of object at another time
			if ((flags & Flags.CanCrossGates) == 0)
			{
				GetInfoAtTime(time, ref tempinfo);
				return tempinfo[main].pos;
			}

			return info[main].pos;
		}

		public Vector Centre
		{
			get { return info[main].pos + Size / 2; }
		}

		public Vector Size
		{
			get { return info[main].Size(); }
		}

		public int Scale
		{
			get { return info[main].scale; }
		}

		public bool Solid
		{
			get { return ((flags & Flags.Solid) != 0); }
		}

		public bool Foreground
		{
			get { return ((flags & Flags.Foreground) != 0); }
		}

		public bool ShowOnMap
		{
			get { return ((flags & Flags.ShowOnMap) != 0); }
		}

		public bool IsLight
		{
			get { return ((flags & Flags.Light) != 0); }
		}

		public bool NoUpdate
		{
			get { return ((flags & Flags.NoUpdate) != 0); }
		}

		protected bool OnPlatform
		{
			get { return (onplatform != null); }
		}

		public Direction ViewThrough
		{
			get { return viewthrough; }
		}

		public Vector GetPos(Vector objpos)
		{
			return info[main].GetPos(objpos);
		}

		public Direction Up
		{
			get { return info[main].up; }
			set { info[main].up = value; }
		} 

		protected bool Active
		{
			get { return ((flags & Flags.Active) != 0); }
			set 
			{ 
				if (value) 
					flags |= Flags.Active; 
				else 
					flags &= ~Flags.Active; 
			}
		}

		public bool KeepActive
		{
			get { return ((flags & Flags.KeepActive) != 0); }
		}

		/// <summary>
		/// The getter rotates the stored velocity for the main part's direction and multiplies it
		/// by the scale. The setter divides by the scale, then rotates back, undoing the getter's
		/// steps in reverse order.
		/// </summary>
		protected Vector ActualVector
		{
			get
			{
				Vector ret = vector;

				// Apply rotation due to direction
				ret.Rotate(Global.DirnAsValue(info[main].up));

				// Apply scaling
				ret = ret.LongMultiply(info[main].scale);

				return ret;
			}
			set
			{
				vector = value;

				// Undo scaling
				vector = vector.LongDivide(info[main].scale);

				// Undo rotation
				vector.Rotate(-Global.DirnAsValue(info[main].up));
			}
		}

		protected float ActualAngle
		{
			get
			{
				return info[main].ActualAngle;
			}
		}

		/// <summary>
		/// Saved data is read in this order: id, position, direction as an Int32, then scale. The
		/// part size is fixed at one block, not read.
		/// </summary>
		public GameObject(BinaryReader reader)
		{
			// Read in saved game string
			id = reader.ReadInt32();

			info = new ObjectInfo[1];

			info[main].Init();
			info[main].size = new Vector(BIG_SCALE, BIG_SCALE);
			info[main].pos.Load(reader);
			info[main].up = (Direction)reader.ReadInt32();
			info[main].scale = reader.ReadInt32();
		}

		/// <summary>
		/// One part of one block, facing up, at unit scale.
		/// </summary>
		public GameObject()
		{
			info = new ObjectInfo[1];
			info[main].Init();
			info[main].size = new Vector(BIG_SCALE, BIG_SCALE);
			info[main].up = Direction.Up;
			info[main].scale = Vector.One;
		}

		/// <summary>
		/// Must run after the subclass has set `info` and its textures. Each origin is set to its
		/// texture's centre before the copy into tempinfo, so the copies keep that origin.
		/// </summary>
		protected void Init()
		{
			// Make tempinfo array because temporary object info is used to render echoes
			tempinfo = new ObjectInfo[info.Length];

			for (int i = 0; i < info.Length; i++)
			{
				if (info[i].tex != null)
					info[i].origin = info[i].tex.Centre;

				tempinfo[i] = info[i];
			}
		}

		public virtual List<GameObject> GetChildObjects()
		{
			return null;
		}
		
		/// <summary>
		/// Inactive objects do nothing. Objects without CanCrossGates take their position for the
		/// current tick from GetInfoAtTime.
		/// </summary>
		public virtual UpdateAction Update()
		{
			if (!Active) return UpdateAction.None;

			// Get the actual position of the node this time
			// and do movement across the time gate if necessary
			if ((flags & Flags.CanCrossGates) == 0)
			{
				// The pre-update position is kept so that the jump to the fetched position can be
				// replayed as movement.
				Vector oldpos = info[main].pos;
				GetInfoAtTime(Global.gametime, ref info);

				// If some movement has occured since last game loop
				// cross the gateway
				if (Global.gametime == lasttime + 1)
				{
					ActualVector = info[main].pos - oldpos;
					info[main].pos = oldpos;

					Direction hitdirn;

					Move(Global.Map, out hitdirn);
				}

				lasttime = Global.gametime;
			}

			return UpdateAction.None;
		}

		public virtual void SetLight(Map.Mapping mapping, int time)
		{
		}

		/// <summary>
		/// lastpos is recorded even for inactive objects. Echoes are collected only while time
		/// travel is on, and only for objects with CanCrossGates.
		/// </summary>
		public virtual void PostUpdate()
		{
			// Clear list of past echoes when not timetravelling
			if (!Global.timetravel)
				pastechoes = null;

			lastpos = info[main].pos;

			if (!Active)
				return;

			// If timetravelling collect echoes
			if (Global.timetravel && (flags & Flags.CanCrossGates) != 0)
			{
				if (pastechoes == null)
				{
					// Create echo linked lists
					pastechoes = new List<PastEcho>[info.Length];

					for (int i = 0; i < info.Length; i++)
						pastechoes[i] = new List<PastEcho>();
				}

				for (int j = 0; j < info.Length; j++)
				{
					// A new run starts when none exists yet or the last run does not end on the
					// previous tick.
					if (pastechoes[j].Count == 0 || !pastechoes[j][pastechoes[j].Count - 1].Joins(Global.gametime))
						// Insert a new echo
						pastechoes[j].Add(new PastEcho(Global.gametime));

					// The list indexer returns a copy of the PastEcho, but the copy shares its
					// snapshot list, so the Add lands in the stored run. Every part gets a
					// snapshot on the same tick, so all parts' run lists keep the same layout,
					// which Render relies on.
					pastechoes[j][pastechoes[j].Count - 1].Add(info[j]);
				}
			}
		}

		public virtual void Reset()
		{
			pastechoes = null;
		}

		/// <summary>
		/// Default: the current main part, written to slot 0. Subclasses with a scripted past or
		/// future override this.
		/// </summary>
		protected virtual void GetInfoAtTime(int time, ref ObjectInfo[] info)
		{
			info[0] = this.info[main];
		}

		/// <summary>
		/// Strict overlap test, so touching edges do not count. A one-block object at x 0 does not
		/// hit a box starting at x 65536, because 65536 &gt; 65536 is false.
		/// </summary>
		public bool Hit(Vector objpos, Vector objsize)
		{
			return info[main].pos.x < objpos.x + objsize.x && info[main].pos.x + Size.x > objpos.x
				&& info[main].pos.y < objpos.y + objsize.y && info[main].pos.y + Size.y > objpos.y;
		}

		/// <summary>
		/// The scale is copied before Size is taken, because Size depends on it. Subtracting half
		/// the size makes the computed point the satellite's centre. The angle adds the main part's
		/// direction and angle, so satellites turn with it.
		/// </summary>
		protected void SetSatelliteObj(int i, Vector pos, float angle)
		{
			// Set satellite relative obj to parent objects current position
			info[i].pos = GetSatellitePt(Centre, pos);
			info[i].scale = info[main].scale;
			info[i].pos -= info[i].Size() / 2;
			info[i].angle = angle + Global.AngleFromDirn(info[main].up) + info[main].angle;
		}

		protected Vector GetSatellitePt(Vector refpt, Vector pos)
		{
			return info[main].GetSatellitePt(refpt, pos);
		}

		/// <summary>
		/// Inverse of GetSatellitePt: moves the point relative to the centre, divides by the scale
		/// and undoes the rotation.
		/// </summary>
		protected Vector GetLocalPt(Vector pos)
		{
			pos -= Centre;
			pos = pos.LongDivide(info[main].scale);
			return pos.Rotate(-ActualAngle);
		}

		protected virtual Map.CollideType Move(Map map, out Direction hitdirn)
		{
			// The position before moving is passed to every other object, so each can tell whether
			// it was resting against or overlapping this one.
			Vector oldpos = info[main].pos;
			Map.CollideType hittype = Map.CollideType.None;

			hitdirn = Direction.None;

			if (vector.x != 0 || vector.y != 0)
				hittype = MoveInternal(map, out hitdirn);

			// Only solid objects push or carry others. This runs even when the object did not move
			// itself.
			if ((flags & Flags.Solid) != 0)
				for (LinkedListNode<GameObject> node = Objects.updatelist.First; node != null; node = node.Next)
					if (node.Value != this)
						node.Value.ObjMove(map, oldpos, this);

			return hittype;
		}

		// Move by a vector but stop if bump into something
		Map.CollideType MoveInternal(Map map, out Direction hitdirn)
		{
			// Movement vec, not the same as vec if direction != up or scale != 1
			Vector movement = ActualVector;

			Vector oldcentre = Centre;
			Vector centre;
			Direction dirn;

			Map.CollideType hitspecial = Map.CollideType.None;

			hitdirn = Direction.None;

			// Jump wall, more general than horizontal
			Map.CollideType tmp = MapHorCollide(movement, out dirn);
			if (tmp != Map.CollideType.None)
			{
				hitdirn |= dirn;
				hitspecial = tmp;
			}

			tmp = MapVerCollide(movement, out dirn);
			if (tmp != Map.CollideType.None)
			{
				hitdirn |= dirn;
				hitspecial = tmp;
			}

			// The only place this should be
			if ((flags & Flags.CanCrossGates) != 0)
			{
				// The centre after both axes is compared with the centre before moving to detect a
				// gate-line crossing.
				centre = Centre;

				// Exclude check: status changes between last move and now
				for (int i = 0; i < Gateway.list.Count; i++)
				{
					Gateway gw = Gateway.list[i];

					if (gw.Valid)
					{
						for (int j = 0; j < 2; j++)
						{
							if (gw.gates[j].CheckCross(oldcentre, centre))
							{
								// After moving through, the exit gate is excluded and the object
								// is pushed off walls along that gate's axis, so it is not blocked
								// right after emerging. Any wall hit from this step is discarded.
								MoveThroughGate(i, j, true);

								// Exclude map so jump and other weirdness through gate still works
								bool hor = gw.gates[1 - j].Dirn == Direction.Left || gw.gates[1 - j].Dirn == Direction.Right;

								gw.gates[1 - j].Exclude();

								map.MoveAwayFromWall(ref info[main].pos, Size, hor);

								hitdirn = Direction.None;
							}
						}
					}
				}
			}

			// Rotates the hit sides back from map orientation into the object's own frame by
			// repeating the quarter turn that brings its up direction round to Up.
			Direction backrot = info[main].up;

			while (backrot != Direction.Up)
			{
				backrot = Global.RotateLeft(backrot);
				hitdirn = Global.RotateLeft(hitdirn);
			}

			// Cleared here so a map exclusion does not carry over into the next move.
			Global.Map.ExclusionArea = null;

			return hitspecial;
		}

		// Returns Map.CollideType.None, .Wall, .WallJump
		Map.CollideType MapHorCollide(Vector movement, out Direction hitdirn)
		{
			Map.CollideType hittype = Map.CollideType.None;

			hitdirn = Direction.None;

			bool hitgate = false;
		
			if ((flags & Flags.CanCrossGates) != 0)
			{
				// Check excludes for gates only
				// (must not collide with previous gates, for when timetravel key is held)
				int gatewayid = 0, gateid = 0;

				if (movement.x >= 0 && !hitgate)
					hitgate = HitAnyGate(info[main].pos, info[main].pos + Size + new Vector(movement.x, 0), Direction.Up, Global.gametime, out gatewayid, out gateid);

				if (movement.x <= 0 && !hitgate)
					hitgate = HitAnyGate(info[main].pos + new Vector(movement.x, 0), info[main].pos + Size, Direction.Down, Global.gametime, out gatewayid, out gateid);

				if (hitgate || HitAnyGate(info[main].pos, info[main].pos + Size, null, Global.gametime, out gatewayid, out gateid))
					Gateway.list[gatewayid].gates[gateid].Exclude();
			}

			// Move right
			if (movement.x > 0)
			{
				// The sweep box is the strip just right of the object, as wide as the movement.
				// The nearest stop among solid objects and the map wins. Example: x 0, width
				// 65536, move 32768 gives a target right edge of 98304; a wall at 81920 leaves x
				// at 16384.
				Vector mobile_pos = new Vector(info[main].pos.x + Size.x, info[main].pos.y);
				Vector mobile_size = new Vector(movement.x, Size.y);

				int hitpos;

				int shortest = info[main].pos.x + Size.x + movement.x;

				if ((flags & Flags.ThroughWalls) == 0 && !hitgate)
				{
					for (LinkedListNode<GameObject> node = Objects.solid.First; node != null; node = node.Next)
					{
						if (node.Value.Collide(this, mobile_pos, mobile_size, Direction.Right, out hitpos) && shortest > hitpos)
						{
							shortest = hitpos;
							hittype = Map.CollideType.Wall;
							hitdirn |= Direction.Right;
						}
					}
				
					Map.CollideType tmp = Global.Map.Collide(mobile_pos, mobile_size, Direction.Right, out hitpos);

					if (tmp != Map.CollideType.None && shortest > hitpos)
					{
						shortest = hitpos;
						hittype = tmp;
						hitdirn |= Direction.Right;
					}
				}

				info[main].pos.x = shortest - Size.x;
			}
			else
			{
				// move left
				if (movement.x < 0)
				{
					// Leftward sweep: the strip just left of the object. The largest stop
					// position, the one nearest the object, wins, and pos.x is set directly to it.
					Vector mobile_pos = new Vector(info[main].pos.x + movement.x, info[main].pos.y);
					Vector mobile_size = new Vector(-movement.x, Size.y);

					int hitpos;

					int longest = info[main].pos.x + movement.x;

					if ((flags & Flags.ThroughWalls) == 0 && !hitgate)
					{
						for (LinkedListNode<GameObject> node = Objects.solid.First; node != null; node = node.Next)
						{
							if (node.Value.Collide(this, mobile_pos, mobile_size, Direction.Left, out hitpos) && longest < hitpos)
							{
								longest = hitpos;
								hittype = Map.CollideType.Wall;
								hitdirn |= Direction.Left;
							}
						}

						Map.CollideType tmp = Global.Map.Collide(mobile_pos, mobile_size, Direction.Left, out hitpos);
						
						if (tmp != Map.CollideType.None && longest < hitpos)
						{
							longest = hitpos;
							hittype = tmp;
							hitdirn |= Direction.Left;
						}
					}

					info[main].pos.x = longest;
				}
			}

			return hittype;
		}

		// Returns Map.CollideType.None, .Wall, .WallJump
		Map.CollideType MapVerCollide(Vector movement, out Direction hitdirn)
		{
			Map.CollideType hittype = Map.CollideType.None;

			hitdirn = Direction.None;

			bool hitgate = false;

			if ((flags & Flags.CanCrossGates) != 0)
			{
				// Check excludes for gates only
				// (must not collide with previous gates, for when timetravel key is held)
				int gatewayid = 0, gateid = 0;

				if (movement.y >= 0 && !hitgate)
					hitgate = HitAnyGate(info[main].pos, info[main].pos + Size + new Vector(0, movement.y), Direction.Right, Global.gametime, out gatewayid, out gateid);

				if (movement.y <= 0 && !hitgate)
					hitgate = HitAnyGate(info[main].pos + new Vector(0, movement.y), info[main].pos + Size, Direction.Left, Global.gametime, out gatewayid, out gateid);

				if (hitgate || HitAnyGate(info[main].pos, info[main].pos + Size, null, Global.gametime, out gatewayid, out gateid))
					Gateway.list[gatewayid].gates[gateid].Exclude();
			}

			// Move down
			if (movement.y > 0)
			{
				Vector mobile_pos = new Vector(info[main].pos.x, info[main].pos.y + Size.y);
				Vector mobile_size = new Vector(Size.x, movement.y);

				int hitpos;

				int shortest = info[main].pos.y + Size.y + movement.y;

				if ((flags & Flags.ThroughWalls) == 0 && !hitgate)
				{
					for (LinkedListNode<GameObject> node = Objects.solid.First; node != null; node = node.Next)
					{
						if (node.Value.Collide(this, mobile_pos, mobile_size, Direction.Down, out hitpos) && shortest > hitpos)
						{
							shortest = hitpos;
							hittype = Map.CollideType.Wall;
							hitdirn |= Direction.Down;
						}
					}

					Map.CollideType tmp = Global.Map.Collide(mobile_pos, mobile_size, Direction.Down, out hitpos);
					
					if (tmp != Map.CollideType.None && shortest > hitpos)
					{
						shortest = hitpos;
						hittype = tmp;
						hitdirn |= Direction.Down;
					}
				}

				info[main].pos.y = shortest - Size.y;
			}
			else
			{
				// move up
				if (movement.y < 0)
				{
					Vector mobile_pos = new Vector(info[main].pos.x, info[main].pos.y + movement.y);
					Vector mobile_size = new Vector(Size.x, -movement.y);

					int hitpos;

					int longest = info[main].pos.y + movement.y;

					if ((flags & Flags.ThroughWalls) == 0 && !hitgate)
					{
						for (LinkedListNode<GameObject> node = Objects.solid.First; node != null; node = node.Next)
						{
							if (node.Value.Collide(this, mobile_pos, mobile_size, Direction.Up, out hitpos) && longest < hitpos)
							{
								longest = hitpos;
								hittype = Map.CollideType.Wall;
								hitdirn |= Direction.Up;
							}
						}

						Map.CollideType tmp = Global.Map.Collide(mobile_pos, mobile_size, Direction.Up, out hitpos);
						
						if (tmp != Map.CollideType.None && longest < hitpos)
						{
							longest = hitpos;
							hittype = tmp;
							hitdirn |= Direction.Up;
						}
					}

					info[main].pos.y = longest;
				}
			}

			return hittype;
		}

		// Returns whether sprite hits any gates (taking excludes into account)
		// Returns gatewayid, gateid of gate hit
		protected bool HitAnyGate(Vector tl, Vector br, Direction? dirn, int time, out int retgatewayid, out int retgateid)
		{
			retgatewayid = 0;
			retgateid = 0;

			for (int j = 0; j < Gateway.list.Count; j++)
			{
				Gateway gw = Gateway.list[j];

				if (gw.Valid)
				{
					for (int k = 0; k < 2; k++)
					{
						if (gw.GateSeeThrough(k, info[main].scale, time))
						{
							// Exclude by direction
							if (dirn != null)
							{
								Direction checkdirn = gw.gates[k].Dirn;

								if (checkdirn != dirn)
									continue;
							}

							if (gw.gates[k] != null && gw.gates[k].Hit(tl, br, true, true))
							{
								retgatewayid = j;
								retgateid = k;

								return true;
							}
						}
					}
				}
			}

			return false;
		}

		// Returns number that objects direction reference changes by as encountering gate
		virtual protected int MoveThroughGate(int gatewayid, int gateid, bool updatemapping)
		{
			int dirnchange = ObjThroughGate(ref info[main], gatewayid, gateid);

			// Make velocity in right direction
			if (gatewayid != (int)GateSelector.Type.Rotating)
				vector = vector.Rotate(dirnchange * MathHelper.PiOver2);

			return dirnchange;
		}

		// Doesn't change velocity
		protected int ObjThroughGate(ref ObjectInfo info, int gatewayid, int gateid)
		{
			Gateway gw = Gateway.list[gatewayid];

			Vector objcentre = info.pos + info.Size() / 2;

			int scalediff;
			int dirnchange = gw.MoveThrough(ref objcentre, gateid, out scalediff);

			// Scale difference
			info.scale = Global.LongMultiply(info.scale, scalediff);

			if (gatewayid == (int)GateSelector.Type.Rotating)
			{
				for (int r = dirnchange; r > 0; r--)
					info.up = Global.RotateRight(info.up);
			}
			else
			{
				info.angle += dirnchange * MathHelper.PiOver2;
				info.angle = MathHelper.WrapAngle(info.angle);
			}

			info.pos = objcentre - info.Size() / 2;

			return dirnchange;
		}

		/// <summary>
		/// Non-solid objects never block. Otherwise, given a mover's sweep box and direction,
		/// reports the edge the mover must stop at. Example for Down: top at 131072, sweep y 98304
		/// height 65536; 163840 &gt; 131072 and 98304 &lt;= 131072, so newpos is 131072.
		/// </summary>
		virtual public bool Collide(GameObject obj, Vector pos, Vector size, Direction dirn, out int newpos)
		{
			bool collide = false;

			newpos = 0;

			// If psuedo object (eg. trigger box) ignore it for collisions
			if ((flags & Flags.Solid) == 0)
			{
				return false;
			}

			if (dirn == Direction.Down)
				if (VerLineUp(pos, size) && pos.y + size.y > info[main].pos.y && pos.y <= info[main].pos.y)
				{
					newpos = info[main].pos.y;
					collide = true;
				}

			if (dirn == Direction.Up)
				if (VerLineUp(pos, size) && pos.y + size.y >= info[main].pos.y + Size.y && pos.y < info[main].pos.y + Size.y)
				{
					newpos = info[main].pos.y + Size.y;
					collide = true;
				}

			if (dirn == Direction.Right)
				if (HorLineUp(pos, size) && pos.x + size.x > info[main].pos.x && pos.x <= info[main].pos.x)
				{
					newpos = info[main].pos.x;
					collide = true;
				}

			if (dirn == Direction.Left)
				if (HorLineUp(pos, size) && pos.x + size.x >= info[main].pos.x + Size.x && pos.x < info[main].pos.x + Size.x)
				{
					newpos = info[main].pos.x + Size.x;
					collide = true;
				}

			return collide;
		}

		// Handles object colliding with platforms and moving platforms
		bool ObjMove(Map map, Vector oldobjpos, GameObject obj)
		{
			Vector movement = obj.Pos - oldobjpos;

			Direction objdirn = Direction.Down;

			Vector oldvec = vector;

			Direction movehit;

			bool crush = false;
			bool onobj = false;

			if ((flags & Flags.Unmovable) != 0)
				return false;

			// Translate movement vector for objecct direction

			Direction checkconv = Up;

			// Turns Down into the side of obj this object rests against in its own frame, using
			// the same number of turns that bring its up direction to Up.
			while (checkconv != Direction.Up)
			{
				checkconv = Global.RotateLeft(checkconv);
				objdirn = Global.RotateRight(objdirn);	
			}

			// Check if pushed by object
			if ((objdirn & Direction.Down) != 0 && info[main].pos.x + Size.x > oldobjpos.x && info[main].pos.x < oldobjpos.x + obj.Size.x
				&& info[main].pos.y + Size.y == oldobjpos.y)
				onobj = true;

			if ((objdirn & Direction.Up) != 0 && info[main].pos.x + Size.x > oldobjpos.x && info[main].pos.x < oldobjpos.x + obj.Size.x
				&& info[main].pos.y == oldobjpos.y + obj.Size.y)
				onobj = true;

			if ((objdirn & Direction.Right) != 0 && info[main].pos.y + Size.y > oldobjpos.y && info[main].pos.y < oldobjpos.y + obj.Size.y
				&& info[main].pos.x + Size.x == oldobjpos.x)
				onobj = true;

			if ((objdirn & Direction.Left) != 0 && info[main].pos.y + Size.y > oldobjpos.y && info[main].pos.y < oldobjpos.y + obj.Size.y
				&& info[main].pos.x == oldobjpos.x + obj.Size.x)
				onobj = true;

			// Object adds to own movement vector
			if (onobj)
			{
				// The platform's movement is replayed as this object's velocity, then the velocity
				// is restored so its own motion is unaffected.
				lastplatmove = movement;

				ActualVector = movement;

				Move(map, out movehit);

				vector = oldvec;

				// Set distance being carried to this platform's last move
				// when just got on
				if (onplatform == null)
				{
					// On first boarding, the platform's movement along the object's horizontal
					// axis is taken out of its velocity, so the carry is not counted twice on top
					// of its own motion.
					Vector carrieddist = ActualVector;

					if (info[main].up == Direction.Up || info[main].up == Direction.Down)
						carrieddist.x -= movement.x;
					else
						carrieddist.y -= movement.y;

					ActualVector = carrieddist;
				}

				onplatform = obj;
				
				crush = true;
			}
			else
			{
				// Was on it last time object moved
				if (onplatform == obj)
				{
					// Cancel jump
					int oldyvec = vector.y;
						
					onplatform = null;

					// Carry through carried distance
					ActualVector += movement;

					vector.y  = oldyvec;

					lastplatmove = Vector.Zero;
				}
			}

			// If now hit perform normal movement
			if (Hit(obj.Pos, obj.Size) && !Hit(oldobjpos, obj.Size))
			{
				Vector oldpos = info[main].pos;

				ActualVector = movement;
				
				Move(map, out movehit);

				vector = oldvec;

				if (Hit(obj.Pos, obj.Size))
					info[main].pos = oldpos;

				crush = true;
			}

			return crush;
		}

		public virtual void CancelFutureEvents()
		{

		}

		/// <summary>
		/// True when the box and this object overlap horizontally, with edges exclusive.
		/// </summary>
		public bool VerLineUp(Vector pos, Vector size)
		{
			return pos.x + size.x > info[main].pos.x && pos.x < info[main].pos.x + Size.x;
		}

		/// <summary>
		/// True when the box and this object overlap vertically, with edges exclusive.
		/// </summary>
		public bool HorLineUp(Vector pos, Vector size)
		{
			return pos.y + size.y > info[main].pos.y && pos.y < info[main].pos.y + Size.y;
		}

		/// <summary>
		/// For the current tick every part is drawn. For another tick, objects without
		/// CanCrossGates draw their state at the other gateway time. Gate-crossing objects also get
		/// a copy drawn through a visible gate's partner they overlap, when that gate's time offset
		/// links this time to now.
		/// </summary>
		public virtual void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			if (Active)
			{
				// Bit of a mess
				if (time == Global.gametime)
				{
					// Render object
					for (int i = 0; i < info.Length; i++)
						info[i].Render(batch, mapping);
				}
				else
					if ((flags & Flags.CanCrossGates) == 0)
					{
						int? othertime = Gateway.GetOtherTime();

						GetInfoAtTime((int)othertime, ref tempinfo);

						for (int i = 0; i < info.Length; i++)
							tempinfo[i].Render(batch, mapping);
					}

				// If is a whole thing which can through time gates and not currently being timetravelled
				// render objects for both these times
				if (((flags & Flags.CanCrossGates) == 0))
					return;

				// Render through the gateway

				Vector tl = info[main].pos;
				Vector br = tl + info[main].Size();

				for (int j = 0; j < Gateway.list.Count; j++)
				{
					Gateway gw = Gateway.list[j];

					if (gw.Valid)
					{
						for (int k = 0; k < 2; k++)
						{
							if (gw.GateVisible(k, time) && gw.gates[1 - k].Hit(tl, br, true, false))
							{
								// On other side of a gateway
								if (time + gw.TimeDiff(k) == Global.gametime)
								{
									for (int i = 0; i < info.Length; i++)
									{
										// Setup the info as if going through the gate
										ObjectInfo throughinfo = info[i];

										ObjThroughGate(ref throughinfo, j, 1 - k);

										throughinfo.Render(batch, mapping);
									}
								}
							}
						}
					}
				}
			}

			// Render echo
			if (pastechoes == null) return;

			// The main part decides whether a run has a snapshot at this time. The same run index
			// is then read for every part, which works because PostUpdate keeps every part's run
			// layout identical. The last snapshot of each run is excluded.
			for (int i = 0; i < pastechoes[main].Count; i++)
			{
				bool gotecho = pastechoes[main][i].GetAtTime(time, ref echo, i == pastechoes[0].Count - 1);

				if (gotecho)
					for (int j = 0; j < pastechoes.Length; j++)
					{
						PastEcho pastecho = pastechoes[j][i];

						pastecho.GetAtTime(time, ref echo, i == pastechoes[j].Count - 1);

						echo.Render(batch, mapping);
					}

				Vector tl = echo.pos;
				Vector br = tl + echo.Size();

				// Gateway allows seeing of this object panel
				for (int j = 0; j < Gateway.list.Count; j++)
				{
					Gateway gw = Gateway.list[j];

					if (gw.Valid)
					{
						for (int k = 0; k < 2; k++)
						{
							if (gw.GateVisible(k, time))
							{
								PastEcho pastecho = pastechoes[main][i];

								// The run is also looked up at the time seen through the gate. If
								// that snapshot overlaps the partner gate, every part is drawn as
								// moved through the gateway.
								bool gotobj = pastecho.GetAtTime(time + gw.TimeDiff(k), ref otherecho, i == pastechoes[0].Count - 1);

								Vector objtl = otherecho.pos;
								Vector objbr = objtl + otherecho.Size();

								if (gotobj && gw.gates[1 - k].Hit(objtl, objbr, true, false))
								{
									for (int l = 0; l < pastechoes.Length; l++)
									{
										pastechoes[l][i].GetAtTime(time + gw.TimeDiff(k), ref otherecho, i == pastechoes[l].Count - 1);

										ObjThroughGate(ref otherecho, j, 1 - k);

										otherecho.Render(batch, mapping);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each object is drawn in exactly one of the foreground and background passes, matching
		/// its Foreground flag.
		/// </summary>
		public virtual void RenderMap(SpriteBatch batch, Map.Mapping mapping, int time, bool fore)
		{
			if ((Foreground && fore) || (!Foreground && !fore))
				Render(batch, mapping, time);
		}
	}

	/// <summary>
	/// Objects the player can interact with. Interact returns an Action for the caller to apply,
	/// such as Heal.
	/// </summary>
	abstract internal class Interactable : GameObject
	{
		public enum Action
		{
			None = 0,
			Heal
		}

		public Interactable(BinaryReader reader)
			: base(reader)
		{
		}

		public abstract Action Interact(bool interacting);
	}
}

/*
 * Traces a laser beam each update, starting at the emitter and heading up, through mirror
 * reflections and gateway crossings. It triggers any LaserSwitch at the end of the beam and builds
 * textured triangles for drawing. One trace runs at the current game time and, when Gateway
 * reports another time, a second runs at that time. Each segment is written into the current or
 * other vertex buffer by its time, and Render draws the buffer that matches the time being shown.
 * The sprite batch is ended and restarted around the beam drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways {
	class Laser : GameObject {

		public Vector ShowPos {
			get {
				return showpos;
			}
		}

		/// <summary>
		/// Cap on triangles per buffer; the vertex and index arrays hold three entries per
		/// triangle.
		/// </summary>
		private const int MAX_PRIMS = 64;
		private static BasicEffect effect;
		private static SamplerState sampstate;
		
		static Laser() {
			effect = new BasicEffect(Global.graphics.GraphicsDevice);
			effect.TextureEnabled = true;
			effect.LightingEnabled = false;
			effect.VertexColorEnabled = false;
			effect.World = Matrix.Identity;
			effect.Texture = ContentStore.Objects.laserbeam;
			sampstate = new SamplerState();
			sampstate.AddressU = TextureAddressMode.Clamp;
			// The beam is clamped across its width and mirrored along its length, because the
			// random V range in CreateVertices runs outside 0 to 1.
			sampstate.AddressV = TextureAddressMode.Mirror;
		}

		/// <summary>
		/// The current buffer holds segments at Global.gametime; the other buffer holds segments at
		/// any other time, including beams that changed time through a gateway.
		/// </summary>
		private Beams current = new Beams(), other = new Beams();
		private Mirror mirror;
		private Vector showpos;
		/// <summary>
		/// Source times at which this laser hit a switch during time travel; they are passed to the
		/// mirror check and cleared whenever time travel is off.
		/// </summary>
		private TimeSet blocktimes;

		public Laser(System.IO.BinaryReader reader, Mirror mirror) : base(reader) {
			info[0].tex = ContentStore.Objects.laser[0];
			info[0].size = new Vector(2 * Global.GRIDSIZE, 2 * Global.GRIDSIZE);
			flags |= Flags.NoSatPos | Flags.Foreground;
			this.mirror = mirror;
			blocktimes = new TimeSet();
			Init();
		}

		public override UpdateAction Update() {

			// Both buffers are rebuilt from scratch every update, so geometry from the previous
			// tick never lingers.
			current.Reset(); other.Reset();

			Vector p0 = GetPos(new Vector(Global.GRIDSIZE / 2, 0));
			if (!Global.timetravel) blocktimes.Clear();

			FollowLaser(p0, Global.AngleFromDirn(Up), Global.AngleFromDirn(Up),
					  info[0].scale, Global.gametime, Global.gametime, false);

			int? othertime = Gateway.GetOtherTime();
			if (othertime != null)
				FollowLaser(p0, Global.AngleFromDirn(Up), Global.AngleFromDirn(Up),
						  info[0].scale, othertime.Value, othertime.Value, false);

			return UpdateAction.None;
		}

		private void FollowLaser(Vector p0, float p0angle, float angle, int scale, int sourcetime, int time, bool viewing) {

			Vector p1;
			Direction hitsidedirn;
			GameObject o = Objects.LineOfSight(p0, angle, time, out p1, out hitsidedirn);
			float hitside = Global.AngleFromDirn(hitsidedirn);
			float newangle;
			Beams b;
			// The buffer is chosen by the segment's own time, so a beam that left at gametime but
			// crossed a time-shifting gateway goes into the other buffer.
			if (time == Global.gametime) b = current; else b = other;
			
			// CheckHit may shorten p1 and change hitside, and it supplies the reflected angle in
			// newangle.
			Mirror.HitType hit = mirror.CheckHit(this, p0, ref p1, angle, time, blocktimes.IsSet(sourcetime), ref hitside, out newangle);

			Global.soundman.PlaySound("Laser_Switch_Loop", (p0 + p1) / 2, info[main].scale);
			Global.soundman.PlaySound("Laser_Switch_Loop", p1, info[main].scale);

			if (hit != Mirror.HitType.None) {
				bool hittingmain = hit == Mirror.HitType.Main;
				if (viewing) showpos = p1;
				// A false return, from a full buffer or parallel end lines, ends this branch;
				// because every successful call adds at least one triangle, this also bounds the
				// recursion.
				if (!b.CreateVertices(p0, p1, scale, angle, p0angle, hitside)) return;
				// The next segment updates showpos only if this reflection came off the mirror's
				// main part.
				FollowLaser(p1, hitside, newangle, scale, sourcetime, time, hittingmain);
				return;
			} else {
				if (viewing) showpos = p1;
				if (!b.CreateVertices(p0, p1, scale, angle, p0angle, hitside)) return;
				if (o != null) {
					LaserSwitch lasersw = o as LaserSwitch;
					if (lasersw != null) {
						lasersw.LaserHit(time);
						// Only switch hits made while time travel is on are remembered, keyed by
						// the time the beam left the emitter.
						if (Global.timetravel) blocktimes.AddValue(sourcetime);
					}
				}
			}

			
			
			// Check for intersection with gateways
			foreach (Gateway g in Gateway.list) {
				
				if (!g.Valid) continue;

				for (int gi = 0; gi < 2; ++gi) {
					if (g.gates[gi] == null) continue;
					if (!g.GateSeeThrough(gi, scale, time)) continue;

					// Gateways are checked only for a beam that ended without a mirror hit, since
					// the mirror branch returns above.
					if (g.gates[gi].CheckCross(p0, p1)) {
						Vector pout = p1;

						int gatescale;
						int dirn = g.MoveThrough(ref pout, gi, out gatescale);

						// Each unit of dirn turns the beam and its end side a quarter turn, so
						// dirn 2 reverses them.
						while (dirn-- > 0) {
							angle += (float)(Math.PI / 2);
							hitside += (float)(Math.PI / 2);
						}

						scale = Global.LongMultiply(scale, gatescale);
						Vector seg0 = g.gates[1 - gi].GetPos(true, true, false);
						Vector seg1 = g.gates[1 - gi].GetPos(false, true, false);
						Vector far = pout + Global.AngleDistToVector(angle, Global.GRIDSIZE);
						// Snaps the exit point onto the line of the opposite gate by intersecting
						// the beam ray with that gate's two ends.
						pout = Global.LineIntersect(pout, far, seg0, seg1).Value;
						// The crossing shifts the beam's time by the gate's time difference, which
						// can switch later segments into the other buffer.
						FollowLaser(pout, hitside, angle, scale, sourcetime, time + g.TimeDiff(gi), viewing);

						// Maps the showpos set by the deeper trace back through the opposite gate
						// to this side.
						if (viewing) g.MoveThrough(ref showpos, 1 - gi, out gatescale);
					}
				}
			}
		}

		public override void Reset() {
			blocktimes = new TimeSet();
			base.Reset();
		}

		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time) {
			base.Render(batch, mapping, time);
			// The sprite batch is ended so the beam triangles can be drawn with BasicEffect; it is
			// restarted at the end so sprite drawing can continue.
			batch.End();
			effect.View = mapping.GetView();
			effect.Projection = Global.projection;
			// Sampler slot 0 is saved and restored so the beam's clamp and mirror modes do not
			// leak into later sprite drawing.
			SamplerState sav = Global.graphics.GraphicsDevice.SamplerStates[0];
			Global.graphics.GraphicsDevice.SamplerStates[0] = sampstate;
			foreach (EffectPass p in effect.CurrentTechnique.Passes) {
				p.Apply();
				if (time == Global.gametime) current.Draw();
				else other.Draw();
			}
			Global.graphics.GraphicsDevice.SamplerStates[0] = sav;
			batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, Global.stencilstate, RasterizerState.CullCounterClockwise);
		}

		public override void RenderMap(SpriteBatch batch, Map.Mapping mapping, int time, bool fore) {
			// The map view draws only the sprite, not the beam, and only in the pass that matches
			// the Foreground flag.
			if ((Foreground && fore != false) || (!Foreground && !fore))
				base.Render(batch, mapping, time);
		}

		private class Beams {
			VertexPositionTexture[] vertices = new VertexPositionTexture[3 * MAX_PRIMS];
			short[] indices = new short[3 * MAX_PRIMS];
			int numprims;
			int numverts;

			public void Reset() {
				numprims = 0;
				numverts = 0;
			}

			public bool CreateVertices(Vector p0, Vector p1, int scale, float angle, float p0ang, float p1ang) {
				// Refuses once 63 or more triangles exist, leaving room for the two triangles a
				// quad needs; at 62, a quad fills indices up to 191 of 192.
				if (numprims > MAX_PRIMS - 2) return false;

				// The end lines run a quarter turn from the surface angles and cut the beam's
				// edges, so each end meets the surface it touches.
				p0ang += (float)(Math.PI / 2);
				p1ang += (float)(Math.PI / 2);

				// Half the beam width; scale is divided by 32 before multiplying, so scale 64 with
				// a 16-texel-wide texture gives 2 times 8, or 16.
				Vector toside = Global.AngleDistToVector(angle + (float)(Math.PI / 2), scale / 32 *
					(effect.Texture.Width / 2));
				Vector p0l = p0 - toside;
				Vector p0r = p0 + toside;
				Vector p1l = p1 - toside;
				Vector p1r = p1 + toside;

				Vector? ptl = Global.LineIntersect(p0l, p1l, p0, p0 + Global.AngleDistToVector(p0ang, Global.GRIDSIZE));
				Vector? ptr = Global.LineIntersect(p0r, p1r, p0, p0 + Global.AngleDistToVector(p0ang, Global.GRIDSIZE));
				Vector? pbl = Global.LineIntersect(p0l, p1l, p1, p1 + Global.AngleDistToVector(p1ang, Global.GRIDSIZE));
				Vector? pbr = Global.LineIntersect(p0r, p1r, p1, p1 + Global.AngleDistToVector(p1ang, Global.GRIDSIZE));

				// A null means an edge is parallel to an end line, so no quad exists.
				if (ptl == null || ptr == null || pbl == null || pbr == null) return false;

				Vector tl = ptl.Value;
				Vector tr = ptr.Value;
				Vector bl = pbl.Value;
				Vector br = pbr.Value;

				// Texturing
				float srcTop = Global.RndFloat() * (effect.Texture.Height);
				int numGrids;
				Vector lenVec = p0 - p1;
				numGrids = Global.LongDivide(lenVec.MainDist(), scale);
				// The texture repeats every 32 texels per grid of length: a beam 3 scale units
				// long spans V from srcTop down to srcTop minus 96.
				float bottom = srcTop - numGrids * 32;

				// If the start and end cut lines cross, the four corners would make a twisted
				// quad, so a single triangle is drawn from the crossing point.
				Vector? middle = Global.LineSegIntersect(tl, tr, bl, br);
				if (middle != null) {
					if (Global.LeftOfLine(tr, br, middle.Value)) {
						vertices[numverts].Position = br.Convert;
						vertices[numverts + 1].Position = tr.Convert;
						vertices[numverts + 2].Position = middle.Value.Convert;
						vertices[numverts].TextureCoordinate = new Vector2(1, srcTop / effect.Texture.Height);
						vertices[numverts + 1].TextureCoordinate = new Vector2(1, bottom / effect.Texture.Height);
						vertices[numverts + 2].TextureCoordinate = new Vector2(0, bottom / effect.Texture.Height);
						indices[numprims * 3] = (short)(numverts);
						indices[numprims * 3 + 1] = (short)(numverts + 1);
						indices[numprims * 3 + 2] = (short)(numverts + 2);
						numverts += 3; numprims += 1;
					} else {
						vertices[numverts].Position = tl.Convert;
						vertices[numverts + 1].Position = bl.Convert;
						vertices[numverts + 2].Position = middle.Value.Convert;
						vertices[numverts].TextureCoordinate = new Vector2(0, bottom / effect.Texture.Height);
						vertices[numverts + 1].TextureCoordinate = new Vector2(0, srcTop / effect.Texture.Height);
						vertices[numverts + 2].TextureCoordinate = new Vector2(1, bottom / effect.Texture.Height);

						indices[numprims * 3] = (short)(numverts);
						indices[numprims * 3 + 1] = (short)(numverts + 1);
						indices[numprims * 3 + 2] = (short)(numverts + 2);
						numverts += 3; numprims += 1;
					}
				} else {	// No middle vertex - valid quad
					// The two triangles share corners 2 and 1 as indices 0,1,2 and 3,2,1.
					vertices[numverts    ].Position = bl.Convert;
					vertices[numverts + 1].Position = br.Convert;
					vertices[numverts + 2].Position = tl.Convert;
					vertices[numverts + 3].Position = tr.Convert;
					vertices[numverts    ].TextureCoordinate = new Vector2(0, srcTop / effect.Texture.Height);
					vertices[numverts + 1].TextureCoordinate = new Vector2(1, srcTop / effect.Texture.Height);
					vertices[numverts + 2].TextureCoordinate = new Vector2(0, bottom / effect.Texture.Height);
					vertices[numverts + 3].TextureCoordinate = new Vector2(1, bottom / effect.Texture.Height);
					indices[numprims * 3    ] = (short)(numverts);
					indices[numprims * 3 + 1] = (short)(numverts + 1);
					indices[numprims * 3 + 2] = (short)(numverts + 2);
					indices[numprims * 3 + 3] = (short)(numverts + 3);
					indices[numprims * 3 + 4] = (short)(numverts + 2);
					indices[numprims * 3 + 5] = (short)(numverts + 1);
					numverts += 4;
					numprims += 2;
				}

				return true;
			}

			public void Draw() {
				// Nothing is drawn when no segment was built this update.
				if (numprims > 0)
					Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
						vertices, 0, numverts, indices, 0, numprims);
			}
		}
	}
}

/*
 * Pairs gates into gateways and maps positions through them. Init builds a static list of nine
 * gateways (green, purple, blue, red, then five white), and index 2, blue, drives the time-travel
 * queries. Each gateway owns two gate slots. Visibility and see-through checks use the gates'
 * optional times and their length ratio. MoveThrough rotates and scales a position from one gate's
 * start to the other's end, and Update and Render drive the effect and the gate animations.
 */
using System;
using System.Collections.Generic;

namespace Gateways
{
	class Gateway
	{
		/// <summary>
		/// Filled by Init, which must run before TimeTravelling or GetOtherTime index into it.
		/// </summary>
		public static List<Gateway> list;

		/// <summary>
		/// Two slots, either may be null.
		/// </summary>
		public Gate[] gates;
		Effect_Gateway effect;

		public static void Init()
		{
			list = new List<Gateway>();
			list.Add(new Gateway(Effect_Gateway.Color.Green));
			list.Add(new Gateway(Effect_Gateway.Color.Purple));
			list.Add(new Gateway(Effect_Gateway.Color.Blue));
			list.Add(new Gateway(Effect_Gateway.Color.Red));
			list.Add(new Gateway(Effect_Gateway.Color.White));
			list.Add(new Gateway(Effect_Gateway.Color.White));
			list.Add(new Gateway(Effect_Gateway.Color.White));
			list.Add(new Gateway(Effect_Gateway.Color.White));
			list.Add(new Gateway(Effect_Gateway.Color.White));
		}

		public static bool TimeTravelling
		{
			get
			{
				// Time travel is on once the blue gateway has its first gate.
				Gateway gateway = list[2];
				return (gateway.gates[0] != null);
			}
		}

		/// <summary>
		/// Returns null until both Blue gates exist. Vector.One (0x10000) is a scale of 1.0, so the scale limits
		/// in GateSeeThrough do not apply to this check.
		/// </summary>
		public static int? GetOtherTime()
		{
			Gateway gateway = list[2];
			if (gateway.gates[0] == null || gateway.gates[1] == null)
			{
				return null;
			}

			int time;
			// Uses the time difference seen through whichever gate is see-through now.
			if (gateway.GateSeeThrough(0, Vector.One, Global.gametime))
			{
				time = Global.gametime + gateway.TimeDiff(0);
			}
			else
			{
				time = Global.gametime + gateway.TimeDiff(1);
			}
			return time;
		}

		public Gateway(Effect_Gateway.Color color)
		{
			gates = new Gate[2];
			effect = new Effect_Gateway(color);
		}
		public bool Valid
		{
			get
			{
				return ((gates[0] != null) && (gates[1] != null));
			}
		}
		public bool GatePlaced
		{
			get
			{
				return ((gates[0] != null) || (gates[1] != null));
			}
		}
		/// <summary>
		/// A lone gate is always visible. A timed gate is hidden before its own time and, if it is
		/// the earlier of the pair, from its partner's time on.
		/// </summary>
		public bool GateVisible(int gate, int time )
		{
			if (gates[gate] == null) return false;
			if (gates[1-gate] == null) return true;
			if (gates[gate].Time != null)
			{
				if (time < gates[gate].Time.Value) return false;
				if (gates[gate].Time.Value < gates[1-gate].Time.Value)
				{
					if (time >= gates[1-gate].Time) return false;
				}
			}
			return true;
		}
		public bool GateSeeThrough(int gate, int scale, int time)
		{
			if (gates[gate] == null) return false;
			if (gates[1 - gate] == null) return true;

			// Timed gates follow GateVisible's rules; in addition, the later gate is not
			// see-through at the current game time once the player's TimeLoops reaches PastEchoes.
			if (gates[gate].Time != null)
			{
				if (time < gates[gate].Time.Value) return false;
				if (gates[gate].Time.Value < gates[1 - gate].Time.Value)
				{
					if (time >= gates[1 - gate].Time)
						return false;
				}
				else if (time == Global.gametime && Objects.player.TimeLoops >= GameProgress.SaveGame.PastEchoes)
					return false;

			}

			else
			{
				// Both values are 16.16 (0x10000 = 1.0); the combined scale must lie within 0x6000
				// to 0x30000, that is 0.375 to 3.0.
				int scalefactor = Global.LongMultiply(scale, ScaleDiff(gate));
				if (scalefactor < 1024 * 24) return false;
				if (scalefactor > 1024 * 24 * 8) return false;
			}
			return true;
		}
		public void SetGate(Gate gate, int id)
		{
			// Filling an empty slot while the partner exists restarts the partner's opening too,
			// so both animate together.
			if ((gates[id] == null) && (gates[1-id] != null)) gates[1 - id].Open = true;
			gates[id] = gate;
			if (gates[id] != null) gates[id].Open = true;
		}
		/// <summary>
		/// Needs both gates. Takes pos relative to this gate's start, rotates it NumTurns quarter
		/// turns, scales it by the length ratio and re-anchors it at the partner's end. Returns the
		/// turns and outputs the scale.
		/// </summary>
		public int MoveThrough(ref Vector pos, int gate, out int scalediff)
		{
			int turns = NumTurns(gate);
			scalediff = ScaleDiff(gate);
			Vector v = pos - gates[gate].GetPos(true, false, false);
			v.Rotate(turns);
			v.x = Global.LongMultiply(v.x, scalediff);
			v.y = Global.LongMultiply(v.y, scalediff);
			pos = gates[1 - gate].GetPos(false, false, false) + v;
			return turns;
		}
		/// <summary>
		/// Quarter turns from this gate's direction to the opposite of the partner's; adding 4
		/// keeps the result non-negative.
		/// </summary>
		public int NumTurns(int gate)
		{
			int d1 = Global.DirnAsValue(gates[gate].Dirn);
			int d2 = Global.DirnAsValue(Global.Opposite(gates[1 - gate].Dirn));
			int turns = d2 - d1;
			if (turns < 0) turns += 4;
			return turns;
		}
		public int ScaleDiff(int gate)
		{
			// Partner length over this length in 16.16: lengths 3 and 6 give 0x20000 (2.0) from
			// gate 0 and 0x8000 (0.5) from gate 1.
			return (gates[1 - gate].Length << 16) / gates[gate].Length;
		}
		public int TimeDiff(int gate)
		{
			// Untimed pairs have no offset; otherwise the result is the partner's time minus this
			// gate's.
			if (gates[0].Time == null) return 0;
			return gates[1 - gate].Time.Value - gates[gate].Time.Value;
		}
		public void Update()
		{
			effect.Update();
			if (gates[0] != null) gates[0].Update();
			if (gates[1] != null) gates[1].Update();
		}
		public void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, 
			int time, int id, bool? flipbutton)
		{
			if ((gates[id] != null)&&(GateVisible(id,time)))
			{
				RenderGate(batch, mapping, gates[id], id);
				if (flipbutton != null) RenderButton(batch, mapping, gates[id], id, flipbutton.Value);
			}
		}
		public void RenderGate(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, 
			Gate gate, int id)
		{
			Vector start = gate.GetPos(true, false, false);
			Vector end = gate.GetPos(false, false, false);
			Microsoft.Xna.Framework.Rectangle rect=new Microsoft.Xna.Framework.Rectangle();
			// Swapping the ends reverses the drawing direction for gate 1.
			if (id == 1)
			{
				Vector v = start;
				start = end;
				end = v;
			}
			// Dividing by 2048 turns 16.16 coordinates into 32 units per tile.
			rect.X = start.x / 2048;
			rect.Y = start.y / 2048;
			rect.Width = (end.x / 2048) - rect.X;
			rect.Height = (end.y / 2048) - rect.Y;
			effect.Render(mapping, rect, gate.Length/4.0f);
		}
		public void RenderButton(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, 
			Gate gate, int id, bool flipbutton)
		{
			Vector start = gate.GetPos(true, false, false);
			Vector end = gate.GetPos(false, false, false);
			Microsoft.Xna.Framework.Vector2 pos;
			GameTex tex;
			Microsoft.Xna.Framework.Color col = Microsoft.Xna.Framework.Color.White;
			bool first = (id == 0);
			if (flipbutton) first = !first;
			if (Input.keysused) tex = ContentStore.HUD.mouse[first ? 0 : 1];
			else tex = ContentStore.HUD.triggers[first ? 0 : 1];

			if (gates[id] != null) col = Microsoft.Xna.Framework.Color.Blue;
			// The two button spots sit one fifth in from each end.
			Vector p1 = start + (end - start) / 5;
			Vector p2 = end + (start - end) / 5;
			Microsoft.Xna.Framework.Vector2 pos1, pos2;
			pos1 = mapping.MapToScreen(p1, false);
			pos2 = mapping.MapToScreen(p2, false);
			// The first button goes to the end that is leftmost on screen for mostly horizontal
			// gates, or topmost for mostly vertical ones; equal spans fall to the else branch.
			if ((((Math.Abs(pos2.X - pos1.X) > Math.Abs(pos2.Y - pos1.Y)) && (pos1.X < pos2.X)) ||
				((Math.Abs(pos2.X - pos1.X) < Math.Abs(pos2.Y - pos1.Y)) && (pos1.Y < pos2.Y))))
			{
				if (first) pos = pos1;
				else pos = pos2;
			}
			else
			{
				if (first) pos = pos2;
				else pos = pos1;
			}
			int len = gate.Length;
			// With flipbutton, lengths 3 and 6 swap, so the icon is drawn at the other of the two
			// sizes.
			if ((flipbutton) && (len == 3)) len = 6;
			else if ((flipbutton) && (len == 6)) len = 3;
			float scale = len / 4.0f;
			tex.Draw(batch, pos, col, 0, tex.Centre, scale * Global.ScreenScaleF, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
		}
	}
}

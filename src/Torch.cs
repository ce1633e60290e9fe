/*
 * Torch held by the player: its position, angle and scale are set from outside through SetPos, and
 * a null position hides it. LightSwitch reads its centre, angle and Strength to decide whether it
 * is lit. SetLight casts a strip beam for each recorded past echo at the drawn time, and for the
 * live torch only when the present time is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways {
	class Torch : GameObject {
		private const int STRENGTH = 30;
		
		public Torch() {
			info[0].tex = ContentStore.Objects.torch[0];
			flags |= Flags.Light | Flags.Foreground | Flags.KeepActive;
			Init();
		}

		public float? Angle {
			get {
				if (Active) return info[0].angle;
				else return null;
			}
		}

		public Vector? GetPos() {
			if (Active) return Centre;
			else return null;
		}

		public int Strength {
			get {
				// Strength grows with scale; LightSwitch takes five grids off it to get its reach.
				return STRENGTH * Scale;
			}
		}

		public void SetPos(Vector? pos, float angle, int scale) {
			// Hiding the torch keeps its last position and angle; Angle and GetPos then return
			// null.
			Active = pos != null;
			if (pos != null) {
				// pos is the torch's centre; subtracting half its size gives the stored corner
				// position.
				info[0].pos = pos.Value - Size / 2;
				info[0].angle = angle;
				info[0].scale = scale;
			}
		}

		public override void SetLight(Map.Mapping mapping, int time) {
			// Texture height converted to grid units; the beam starts half that length from the
			// centre along the torch's local negative y.
			int lenoffset = info[0].tex.Height * Global.GRIDSIZE / 32;
			if (pastechoes != null) {
				for (int i = 0; i < pastechoes[0].Count; ++i) {
					bool okay = pastechoes[0][i].GetAtTime(time, ref echo, i == pastechoes[0].Count-1);
					if (okay) {
						Vector pos = echo.GetSatellitePt(
							echo.Centre(), new Vector(0, -lenoffset / 2));
						SetLight(mapping, pos, echo.angle, echo.scale);
					}
				}
			}
			if (Active && time == Global.gametime) {
				Vector pos = info[0].GetSatellitePt(Centre, new Vector(0, -lenoffset / 2));
				SetLight(mapping, pos, info[0].angle, info[0].scale);
			}
		}

		private void SetLight(Map.Mapping mapping, Vector torchpos, float angle, int scale) {
			Vector perp = torchpos
				+ Global.AngleDistToVector(angle + (float)(Math.PI / 2), Global.GRIDSIZE / 8);
			Vector perp2 = torchpos
				+ Global.AngleDistToVector(angle - (float)(Math.PI / 2), Global.GRIDSIZE / 8);
			// Brightness is the scaled strength divided by GRIDSIZE, with a fixed pale yellow
			// colour.
			Effect_Lighting.AddStripLight(mapping, perp, perp2, angle, 0.5f, 0.5f, (float)(STRENGTH * scale) / (float)(Global.GRIDSIZE), new Color(1, 1, 0.5F));
		}
	}
}

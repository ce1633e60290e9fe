/*
 * Switch turned on by shining the torch on it. Each update it activates at the current tick if the
 * torch is out, aimed within 0.4 radians of the switch, and close enough for its strength. It
 * plays sounds when the state changes between the previous tick and this one. Lighting and sprite
 * follow IsActive at the time being drawn.
 */
using System;
using Microsoft.Xna.Framework;

namespace Gateways {
	class LightSwitch : Activator {
		private Torch torch;

		public LightSwitch(System.IO.BinaryReader reader, Torch torch) : base(reader) {
			info[0].tex = ContentStore.Objects.lightswitch[0];
			info[0].size = new Vector(2 * Global.GRIDSIZE, 2 * Global.GRIDSIZE);
			flags |= Flags.Light;
			this.torch = torch;
			Init();
		}

		public override UpdateAction Update() {
			Vector? torchpos = torch.GetPos();
			float? torchangle = torch.Angle;
			if (torchpos != null) {
				Vector tolight = Centre - torchpos.Value;
				float torchdir = tolight.Angle();
				// Angle and GetPos are both null only when the torch is inactive, so Value is
				// present here; WrapAngle keeps the difference within minus pi to pi.
				float angleoff = MathHelper.WrapAngle(torchdir - torchangle.Value);
				long dist = torch.Strength - Global.GRIDSIZE * 5;
				// The range is squared in long arithmetic and shifted right 16 bits before it is
				// compared with tolight.DistSquared().
				long distsq = (dist * dist) >> 16;
				if (Math.Abs(angleoff) < 0.4f && tolight.DistSquared() < distsq) {
					ActivateAt(Global.gametime);
				}
			}
			// Comparing this tick with the one before detects the on and off edges, so each sound
			// plays once per change.
			if (IsActive(Global.gametime) && !IsActive(Global.gametime - 1))
				Global.soundman.PlaySound("Light_Switch_On", Centre, info[main].scale);
			if (!IsActive(Global.gametime) && IsActive(Global.gametime - 1))
				Global.soundman.PlaySound("Light_Switch_Off", Centre, info[main].scale);
			return UpdateAction.None;
		}

		public override void SetLight(Map.Mapping mapping, int time) {
			if (IsActive(time)) {
				Effect_Lighting.AddCircleLight(mapping, GetPos(new Vector(Global.GRIDSIZE / 2, Global.GRIDSIZE / 2)), 6, Color.White);
			}
		}

		public override void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, int time) {
            // The texture is picked for the time being drawn, so a view of another time shows the
            // switch as it was then.
            if (IsActive(time))
                info[main].tex = ContentStore.Objects.lightswitch[1];
            else
                info[main].tex = ContentStore.Objects.lightswitch[0];
 			base.Render(batch, mapping, time);
		}
	}
}

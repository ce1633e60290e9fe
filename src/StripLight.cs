/*
 * Strip light whose sprite frame follows the on/off/flicker phase and which casts a strip beam at
 * angle pi from a segment near its lower edge.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways {
	class StripLight : Light {
		public StripLight(System.IO.BinaryReader reader) : base(reader) {
			info[0].tex = ContentStore.Objects.striplight[0];
			info[0].size = new Vector(4 * Global.GRIDSIZE, (5 * Global.GRIDSIZE) / 2);
			Init();
		}

		public override UpdateAction Update() {
			info[0].tex = ContentStore.Objects.striplight[Frame];
			return base.Update();
		}

		public override void SetLight(Map.Mapping mapping, int time) {
			if (activetype == ActiveType.Off) return;
			float lightangle = (float)(Math.PI + 0.4f * Math.Sin(Global.gametime * 0.1f));
			lightangle = (float) Math.PI;
			Vector pos1 = Pos;
			Vector pos2 = Pos;
			// Both ends move 2 scaled grids along y, and the second end moves Size.x further at
			// angle pi/2, so the source segment is as long as the sprite is wide.
			pos1.y += Global.LongMultiply(Global.GRIDSIZE * 2, Scale);
			pos2.y += Global.LongMultiply(Global.GRIDSIZE * 2, Scale);
			pos2 += Global.AngleDistToVector(lightangle - (float)Math.PI / 2, Size.x);
			Effect_Lighting.AddStripLight(mapping, pos1, pos2, lightangle, 0.50f, 0.80f, Strength, lightcolor);
		}
	}
}

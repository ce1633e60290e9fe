/*
 * Monitor light drawn as a screen layer and a case layer, the case texture chosen by an index from
 * the level data. The screen colour fades toward a random target at 0.02 per tick, reaching it
 * after 50 ticks, and picks a new target every 201 updates. The same colour at half strength
 * lights the area around it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways {
	class Monitor : Light {
		// Extend Light
		
		private Vector3 color0;
		private Vector3 color1;
		private float colorfade;
		private float changetime;

		public Monitor(System.IO.BinaryReader reader) : base(reader) {
			// 0 : Monitor screen; 1 : Monitor case

			Vector pos = info[0].pos; Direction up = info[0].up; int scale = info[0].scale;
			int texindex = reader.ReadInt32();

			// Replaces the single info entry made by the base class, so pos, up and scale are
			// copied out first.
			info = new ObjectInfo[2];		
			info[0].Init();
			info[0].tex = ContentStore.Objects.monitors[0];
			info[0].up = up;
			info[0].scale = scale;
			info[0].pos = pos;
			info[0].size = new Vector(1 * Global.GRIDSIZE, 1 * Global.GRIDSIZE);

			info[1].Init();
			info[1].tex = ContentStore.Objects.monitors[texindex];
			info[1].up = up;
			info[1].scale = scale;
			info[1].pos = pos;
			info[1].size = new Vector(1 * Global.GRIDSIZE, 1 * Global.GRIDSIZE);
			
			Init();
			// color1 is still zero at this point, so the first fade starts from black.
			NewColor();
		}

		public override UpdateAction Update() {
		    // Post-decrement fires when the count was 0, so a count of 200 gives a new colour
		    // every 201 updates.
		    if (changetime-- == 0) NewColor();
			if ((colorfade += 0.02f) > 1) colorfade = 1;
			Vector3 c = color0 + colorfade * (color1 - color0);
			info[0].color = new Color(c);
			return base.Update();
		}

		public override void SetLight(Map.Mapping mapping, int time) {
			if (activetype == ActiveType.Off) return;
			Effect_Lighting.AddCircleLight(mapping, Centre, Strength, info[0].color * 0.5f);
		}

		private void NewColor() {
			color0 = color1;
			color1 = new Vector3(Global.RndFloat(), Global.RndFloat(), Global.RndFloat());
			colorfade = 0;
			changetime = 200;
		}
	}
}

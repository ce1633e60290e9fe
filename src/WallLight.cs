/*
 * Wall light whose sprite frame follows the on/off/flicker phase and which casts a circular light
 * of its current strength whenever it is not switched off.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Gateways {
	class WallLight : Light {
		public WallLight(System.IO.BinaryReader reader) : base(reader) {
			info[0].tex = ContentStore.Objects.walllight[0];
			info[0].size = new Vector(Global.GRIDSIZE, Global.GRIDSIZE);
			Init();
		}

		public override UpdateAction Update() {
			info[0].tex = ContentStore.Objects.walllight[Frame];
			return base.Update();
		}

		public override void SetLight(Map.Mapping mapping, int time) {
			if (activetype != ActiveType.Off) {
				Effect_Lighting.AddCircleLight(mapping, Centre, Strength, lightcolor);
			}
		}
	}
}

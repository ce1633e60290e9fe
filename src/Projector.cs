/*
 * Light that casts a coloured strip beam at an angle read from the level data. Its colour drifts
 * by a random small delta every update and is rerolled after a random 1 to 30 updates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways {
	class Projector : Light {
		// Extends Light

		private float angle;
		private Vector3 color;
		private Vector3 colordelta;
		private int changetime;

		public Projector(System.IO.BinaryReader reader) : base(reader) {
			info[0].size = new Vector(Global.GRIDSIZE, Global.GRIDSIZE);
			angle = reader.ReadSingle();
			NewColor();
			Init();
		}

		public override UpdateAction Update() {
			color += colordelta;
			if (changetime-- == 0) NewColor();
			return base.Update();
		}

		public override void SetLight(Map.Mapping mapping, int time) {
			// The two points sit GRIDSIZE/8 to either side of the centre, across the beam
			// direction, giving a source segment GRIDSIZE/4 wide.
			Vector perp = Centre + Global.AngleDistToVector(angle + (float)(Math.PI / 2), Global.GRIDSIZE / 8);
			Vector perp2 = Centre + Global.AngleDistToVector(angle - (float)(Math.PI / 2), Global.GRIDSIZE / 8);
			Effect_Lighting.AddStripLight(mapping, perp, perp2, angle, 0.50f, 0.40f, Strength, new Color(color));
		}

		private void NewColor() {
			color = new Vector3(Global.RndFloat(), Global.RndFloat(), Global.RndFloat());
			colordelta = new Vector3(0.04f * (Global.RndFloat() - 0.5f), 0.04f * (Global.RndFloat() - 0.5f), 0.04f * (Global.RndFloat() - 0.5f));
			// Next(30) gives 0 to 29, and the post-decrement check adds one more update before the
			// next reroll.
			changetime = Global.rnd.Next(30);
		}
	}
}

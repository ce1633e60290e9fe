/*
 * Base class for lights, reading strength, on/off/flicker mode and an RGB colour from the level
 * data. Flickering lights keep a countdown in flickerdelay: positive values count down a shown
 * phase and negative values count up a dim phase. Update swaps between the two phases, and
 * Strength and Frame read the configured or flicker output from the mode and the phase.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Gateways {
	abstract class Light : GameObject {
		
		// Inherited by : WallLight, SwingingLight, Monitor, Projector, StripLight

		public enum ActiveType  {On, Off, FlickerMostlyOn, FlickerMostlyOff};
		protected float strength;
		protected ActiveType activetype;
		protected Color lightcolor;
		protected int flickerdelay;
		
		public ActiveType LightActive {
			get {
				return activetype;
			}
			set {
				activetype = value;
			}
		}

		public Light(System.IO.BinaryReader reader) : base(reader) {
			strength = reader.ReadSingle();
			activetype = (ActiveType) reader.ReadInt32();
			byte r = reader.ReadByte();
			byte g = reader.ReadByte();
			byte b = reader.ReadByte();
			lightcolor = new Color(r, g, b);

			// Starting at 1 makes the first Update end the shown phase at once and begin a dim
			// phase of 4 to 11 ticks.
			if (activetype == ActiveType.FlickerMostlyOn ||
				activetype == ActiveType.FlickerMostlyOff)
				flickerdelay = 1;

			flags |= Flags.Light;
		}

		public override UpdateAction Update() {
			if (flickerdelay < 0) {
				if (++flickerdelay == 0) {
					// One chance in ten of a long phase of 50 to 99 ticks; otherwise the phase
					// lasts 4 to 11 ticks.
					if (Global.rnd.Next(10) == 5) flickerdelay = (50 + Global.rnd.Next(50));
					else flickerdelay = (4 + Global.rnd.Next(8));
				}
			}
			// A positive phase set just above is decremented in the same update, so -1 becoming 7
			// ends this update at 6.
			if (flickerdelay > 0) {
				if (--flickerdelay == 0) {
					flickerdelay = -(4 + Global.rnd.Next(8));
				}
			}
			return UpdateAction.None;
		}

		protected float Strength {
			get {
				switch (activetype) {
					case ActiveType.On:
						return strength;
					case ActiveType.Off:
						return 0;
					case ActiveType.FlickerMostlyOn:
						if (flickerdelay > 0) return strength;
						else return 3 + (2 * Global.RndFloat() - 1);
					case ActiveType.FlickerMostlyOff:
						if (flickerdelay > 0) return 3 + (2 * Global.RndFloat() - 1);
						else return strength;
					default: return 0;
				}
			}
		}
		/// <summary>
		/// Sprite frame for subclasses: 1 for the lit image and 0 for the unlit one, following the
		/// same phases as Strength.
		/// </summary>
		protected int Frame {
			get {
				switch (activetype) {
					case ActiveType.On:
						return 1;
					case ActiveType.Off:
						return 0;
					case ActiveType.FlickerMostlyOn:
						if (flickerdelay > 0) return 1;
						else return 0;
					case ActiveType.FlickerMostlyOff:
						if (flickerdelay > 0) return 0;
						else return 1;
					default: return 0;
				}
			}
		}
	}
}

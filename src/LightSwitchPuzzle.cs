/*
 * Invisible puzzle object built in code, not read from level data. It watches activator 259 plus
 * lightid and, on its rising edge, toggles each strip light in its set. While the first light is
 * on it turns on light switch 264 plus lightid at the next tick. Once door 263 was active on the
 * previous tick, it holds the first light on and forces the switch on for good.
 */
using System.Collections.Generic;

namespace Gateways {
	class LightSwitchPuzzle : Activated {

		int lightid; // Which set of 4 or 5 lights the puzzle is attached to - there are four sets in yellowpuzzle
		StripLight[] lights;
		LightSwitch lightswitch;
		Door door;

		public LightSwitchPuzzle(int lightid) : base() {
			this.lightid = lightid;

			// A single activator group holding one entry by id; lightid 2 watches id 261.
			Activated.ActivatedObj ao = new Activated.ActivatedObj(null);
			ao.id = 259 + lightid;
			List<Activated.ActivatedObj> list0 = new List<Activated.ActivatedObj>();
			list0.Add(ao);
			activators = new List<List<Activated.ActivatedObj>>();
			activators.Add(list0);
			// Only lightid 0 to 3 fill lights; the constructor then needs lights[1], so the set
			// must have at least two entries.
			switch (lightid) {
				case 0:
					lights = new StripLight[2];
					lights[0] = Objects.GetId(42) as StripLight;
					lights[1] = Objects.GetId(43) as StripLight;
					break;
				case 1:
					lights = new StripLight[3];
					lights[0] = Objects.GetId(43) as StripLight; 	// Start on junction
					lights[1] = Objects.GetId(42) as StripLight;
					lights[2] = Objects.GetId(257) as StripLight;
					break;
				case 2:
					lights = new StripLight[3];
					lights[0] = Objects.GetId(257) as StripLight;
					lights[1] = Objects.GetId(43) as StripLight; 	// Start on junction
					lights[2] = Objects.GetId(258) as StripLight;
					break;
				case 3:
					lights = new StripLight[2];
					lights[0] = Objects.GetId(258) as StripLight;
					lights[1] = Objects.GetId(257) as StripLight;
					break;
			}
			lightswitch = Objects.GetId(264 + lightid) as LightSwitch;
			door = Objects.GetId(263) as Door;
			info[main].pos = lights[1].Pos;
		}

		public override UpdateAction Update() {
			if (door.IsActive(Global.gametime - 1)) {
				lights[0].LightActive = Light.ActiveType.On;
				lightswitch.ForceOn(Global.gametime);
			} else {
				// Rising edge only; a light that is On turns Off, and any other mode, flicker
				// included, becomes On.
				if (IsActive(Global.gametime) && !IsActive(Global.gametime - 1 )) {
					for (int i = 0; i < lights.Length; ++i) {
						if (lights[i].LightActive == Light.ActiveType.On)
							lights[i].LightActive = Light.ActiveType.Off;
						else
							lights[i].LightActive = Light.ActiveType.On;
					}
				}
			}
			return UpdateAction.None;
		}

		public override void PostUpdate() {
			if (lights[0].LightActive == Light.ActiveType.On) {
				// Activates the switch one tick ahead, so each update keeps it active through the
				// next tick while the first light stays on.
				lightswitch.ActivateAt(Global.gametime + 1);
			}
			
			base.PostUpdate();
		}

		/// <summary>
		/// The object has no sprite of its own.
		/// </summary>
		public override void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, int time) {
			// Don't render anything
		}
	}
}

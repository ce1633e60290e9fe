using System;
using Microsoft.Xna.Framework;

namespace Gateways {
	/// <summary>
	/// Lamp hanging from a chain that swings with a sine of time; the lamp and chain are drawn from
	/// separate infos.
	/// </summary>
	class SwingingLight : Light {
		private float swingdist;
		private float swingspeed;
		private int timeoffset;

		public SwingingLight(System.IO.BinaryReader reader) : base(reader) {
			
			// Light Chain and Light have to be separately initialized as they can be at 
			// different orientations ... Orientation of the light chain assumed to be not affected
			// by Scale.
			
			// Attributes that belong to both objects - copied to the ObjectInfo structs 
			Vector pos = info[0].pos; 
			Direction up = info[0].up;
			int scale = info[0].scale;

			// info is rebuilt with two entries, so position, up and scale are saved first.
			info = new ObjectInfo[2];		// 0 : Light , 1 : Chain, flags and size only relevant to 0
			info[0].Init();
			info[0].tex = ContentStore.Objects.swinginglight[0];
			info[0].up = up;
			info[0].scale = scale;
			info[0].pos = pos;
			info[0].size = new Vector(0, 0);
			info[0].fliphor = reader.ReadBoolean();
		
			info[1].Init();
			info[1].tex = ContentStore.Objects.lightchain[0];
			info[1].up = up;
			info[1].scale = scale;
			info[1].pos = pos;
			info[1].size = new Vector(0, 0);
			
			swingdist = reader.ReadSingle();
			swingspeed = reader.ReadSingle();
			// Init runs before the pivot offset is added, so it sees the unshifted position.
			Init(); // Easier to approximate centre of stand with normal pos - pos needed for swing calculation

			// Pivot column in the 32 px image, mirrored when flipped horizontally.
			float imgoffset = 21.5f;
			if (info[0].fliphor)
				imgoffset = info[0].tex.Width - imgoffset;

			// Texels to world units: 21.5 texels is about 0.67 grid.
			info[0].pos.x += (int)(imgoffset * Global.GRIDSIZE) / 32;
			info[0].origin = new Vector2(imgoffset, 0);

			info[1].pos = info[0].pos;
			info[1].origin = new Vector2(info[1].tex.Width / 2, 0.0f);
			// Chain is set 21/8 grid from the lamp pivot, on the side set by the flip.
			if (info[0].fliphor) info[1].pos.x -= (Global.GRIDSIZE * 21) / 8;
			else info[1].pos.x += (Global.GRIDSIZE * 21) / 8;
			// Copied into tempinfo so it starts in step with the rebuilt info.
			tempinfo[0] = info[0]; tempinfo[1] = info[1];
			// Random phase so lamps do not swing together.
			timeoffset = Global.rnd.Next(2000);
		}

		public override void SetLight(Map.Mapping mapping, int time) {
			if (activetype == ActiveType.Off) return;
			float angle = AngleAtTime(time);
			float lightangle = angle;
			Vector offset0, offset1;
			if (info[0].fliphor) {
				offset0 = new Vector(-19 * Global.GRIDSIZE / 16, 163 * Global.GRIDSIZE / 32);
				offset1 = new Vector(3 * Global.GRIDSIZE / 16, 43 * Global.GRIDSIZE / 32);
				// The beam points 110 degrees off the swing angle, mirrored with the sprite.
				lightangle += MathHelper.ToRadians(110);
			} else {
				offset0 = new Vector(-3 * Global.GRIDSIZE / 16, 43 * Global.GRIDSIZE / 32);
				offset1 = new Vector(19 * Global.GRIDSIZE / 16, 163 * Global.GRIDSIZE / 32);
				lightangle -= MathHelper.ToRadians(110);
			}
			offset0 = offset0.Rotate(angle);
			offset1 = offset1.Rotate(angle);
			Effect_Lighting.AddStripLight(mapping, Pos + offset0, Pos + offset1, lightangle, 0.50f, 0.8f, Strength, lightcolor);
		}

		public override void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, int time) {
			info[0].angle = AngleAtTime(time);
			info[0].tex = ContentStore.Objects.swinginglight[Frame];
			base.Render(batch, mapping, time);
		}

		private float AngleAtTime(int time) {
			// Angle is swingdist times the sine of (time + phase) times speed, so it can be read
			// at any time.
			float position = (time + timeoffset) * swingspeed;
			return (float)(swingdist * Math.Sin(position));
		}
	}
}

/*
 * Shows an info box for a help point. The constructor places a 14 by 4 unit box relative to the
 * help point's centre, with a pointer toward it. Update requests a fade every frame after the base
 * update. Render draws a heading looked up from the help point's Id, plus the text assigned
 * through Text.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class HelpPointBox : InfoBox
	{
        public string Text { set { text = value; } }

        string text = "";

		public HelpPointBox(GameObject helppoint, int scale)
		{
			type = ObjectType.HelpPointBox;
			Vector p, v;
            Vector vsize = new Vector(
                6 * 65536,
                7 * 65536
            );
            // Offsets are scaled by the box scale, so at scale 1 the box's corner sits 6 units
            // back in x and 7 in y from the help point's centre.
            info[main].pos = helppoint.Centre - vsize.LongMultiply(scale);
            info[main].size = new Vector(
                14 * 65536,
                4 * 65536
            );
            info[main].scale = scale;
            flags |= Flags.Foreground;
            // The pointer spans x offsets 5 to 7 on the box's far edge in y.
            p = info[main].pos + new Vector(5.0f * 65536, info[main].size.y).LongMultiply(scale);
            v = info[main].pos + new Vector(7.0f * 65536, info[main].size.y).LongMultiply(scale);
            target_object = helppoint;
            CreatePointer(p, v);
		}
		
		public override UpdateAction Update()
		{
			UpdateAction action;
			action = base.Update();
			FadeOut = true;
			return action;
		}

		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			if (alpha == 0)
				return;
			
			base.Render(batch, mapping, time);

            // Id 42 looks up HELPPOINT_0042; when no text is found, no heading is drawn.
            string ht_str = TextMan.GetText("HELPPOINT_" + target_object.Id.ToString("0000"));
            if (ht_str != null)
            {
                float ht_scale = 0.4f * Scale / 65536.0f;
                Vector ht_v = new Vector(7.0f * 65536, 0.5f * 65536);
                RenderCentredText(batch, mapping, ht_str,
                    info[main].pos + ht_v.LongMultiply(Scale), ht_scale);
            }

            Vector txtv = new Vector(1.0f * 65536, 1.75f * 65536);
            Vector txtpos = info[main].pos + txtv.LongMultiply(Scale);
            // Single-line text moves down half a unit (0x8000 out of 65536).
            if (!text.Contains("\n"))
                txtpos.y += 0x8000;
            float txtscale = 0.30f * Scale / 65536.0f;
            RenderText(batch, mapping, text, txtpos, txtscale);
		}
	}
}

/*
 * Base for in-world information boxes that fade in or out on each update and draw a tiled backing
 * scaled with the map. A box can also draw a translucent triangle running from two fixed corners
 * to a target. Subclasses set the size and position in info[main], call CreatePointer and fill one
 * of the three target fields. They draw text through helpers whose Color is black at the current
 * alpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gateways
{
	abstract class InfoBox : GameObject
	{
		/// <summary>
		/// Multiplied by the text scale and added to pos.y for each line; at scale 0.5 each line
		/// moves down 81920.
		/// </summary>
		protected const int LINE_SPACING = 163840;
		protected float alpha;
		protected GameObject target_object;
		protected Vector? target_worldpos;
		protected Vector2? target_scrpos;

		bool fadeout;
		public bool FadeOut {
			set { fadeout = value; }
		}

		VertexPositionColor[] pointer;

		protected void CreatePointer(Vector p0, Vector p1)
		{
			pointer = new VertexPositionColor[3];
			
			pointer[0].Position = p0.Convert;
			pointer[1].Position = p1.Convert;
		}

		public override UpdateAction Update()
		{
			// Fading in takes 100 updates to go from 0 to 1, and fading out takes 50 updates to
			// return to 0.
			if (fadeout)
			{
				alpha -= 0.02f;
				if (alpha < 0)
					alpha = 0;
			}
			else
			{
				alpha += 0.01f;
				if (alpha > 1)
					alpha = 1;
			}
			
			return UpdateAction.None;
		}

		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			if (alpha == 0)
				return;

			RenderBacking(batch, mapping);
			if (pointer != null)
			{
				// The pointer is drawn outside the sprite batch, which is then restarted so it is
				// open again when Render returns, as it was on entry.
				batch.End();
				RenderPointer(mapping);
				batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, Global.stencilstate, RasterizerState.CullCounterClockwise);
			}
		}

		void RenderBacking(SpriteBatch batch, Map.Mapping mapping)
		{
			var backing = ContentStore.Objects.backing;
			Vector backingsize = new Vector(backing[0].Width * 2048, backing[0].Height * 2048);

			float scaleby = Global.LongMultiply(mapping.Scale, Scale) / 65536f;
			// All four channels are scaled by alpha, which fades the backing under the
			// premultiplied blending of BlendState.AlphaBlend.
			Color col = new Color(alpha, alpha, alpha, alpha);

			int w = info[main].size.x >> 16;
			int h = info[main].size.y >> 16;

			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					int frame = 0;

					// Picks one of nine backing frames. The row adds 0 for the top, 3 for the
					// middle and 6 for the bottom; the column adds 0 for the left, 1 for the
					// middle and 2 for the right. With w = 4 and h = 3, tile (3, 1) uses frame 5.
					if (y == 0) { } 
					else if (y == h - 1) frame += 6;
					else frame += 3;
					if (x == 0) { }
					else if (x == w - 1) frame += 2;
					else frame += 1;
					
					Vector v = info[main].pos;
					v += new Vector(Global.LongMultiply(x * backingsize.x, Scale), Global.LongMultiply(y * backingsize.y, Scale));
					Vector2 scrpos = mapping.MapToScreen(v);

					backing[frame].Draw(batch, scrpos, col, mapping.Angle, Vector2.Zero, scaleby, SpriteEffects.None, 0);
				}
			}
		}

		protected void RenderText(SpriteBatch batch, Map.Mapping mapping, string str, Vector pos, float scale)
		{
			string[] lines = str.Split('\n');

			for (int i = 0; i < lines.Length; i++)
			{
				mapping.DrawText(Global.gamefont, batch, lines[i], pos, Color, scale);
				pos.y += (int)(LINE_SPACING * scale);
			}
		}

		protected void RenderCentredText(SpriteBatch batch, Map.Mapping mapping, string str, Vector pos, float scale)
		{
			Vector sz = MeasureText(Global.gamefont, mapping, str, scale);
			pos.x -= sz.x / 2;

			mapping.DrawText(Global.gamefont, batch, str, pos, Color, scale);
		}

		protected Vector MeasureText(SpriteFont font, Map.Mapping mapping, string str, float scale)
		{
			Vector2 v = font.MeasureString(str);
			int width = (int)((v.X * 65536) * scale) / 32; // 2048
			int height = (int)((v.Y * 65536) * scale) / 32;

			return new Vector(width, height);
		}

		protected void RenderPointer(Map.Mapping mapping)
		{
			float palpha = alpha;

			// The third vertex is set on every render from the first target present: object first,
			// then world position, then screen position.
			if (target_object != null)
				pointer[2].Position = target_object.Centre.Convert;
			else if (target_worldpos.HasValue)
				pointer[2].Position = target_worldpos.Value.Convert;
			else if (target_scrpos.HasValue)
			{
				pointer[2].Position = mapping.ScreenToMap(target_scrpos.Value).Convert;
				// For screen targets, pointer opacity ramps with the player's x. It is zero below
				// 646·65536, rises linearly to full by 648·65536, and falls again from 660·65536
				// to zero at 662·65536. At 647·65536 the factor is 0.5.
				if (Objects.player.Centre.x < 646 * 2048 * 32)
				{
					palpha = 0;
				}
				else if (Objects.player.Centre.x < 648 * 2048 * 32)
				{
					palpha *= (Objects.player.Centre.x - 646 * 2048 * 32) / (2048 * 32 * 2f);
				}
				if (Objects.player.Centre.x > 662 * 2048 * 32)
				{
					palpha = 0;
				}
				else if (Objects.player.Centre.x > 660 * 2048 * 32)
				{
					palpha *= ((662 * 2048 * 32) - Objects.player.Centre.x) / (2048 * 32 * 2f);
				}
			}

			palpha *= 0.5f;
			
			for (int i = 0; i < 3; i++)
				pointer[i].Color = new Color(palpha, palpha, palpha, palpha);

			ModelVertPosColor.Render(mapping, pointer);
		}

		protected Color Color { get { return new Color(0, 0, 0, alpha); } }
	}
}

/*
 * Animated marker arrow for a map position that the caller sets through Pos. Update advances a
 * 120-frame cycle. Draw turns that frame into squash, hop and sway offsets over the target. If the
 * target is off screen, Draw instead places the arrow on the screen edge, turned toward it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class MapArrow
	{
		Rectangle rect;
		Vector pos;
		int frame;
		
		const int AIR_TIME = 30;
		const int BOUNCE_TIME = 30;
		/// <summary>
		/// Cycle: squash over frames 0–29, hop left over 30–59, squash over 61–89, hop right over
		/// 90–119.
		/// </summary>
		const int TOTAL_TIME = (AIR_TIME + BOUNCE_TIME) * 2;
		
		const float ARROW_OFFSCR_PAD = 50;
		
		public Vector Pos { set { pos = value; } }
		
		public MapArrow(string img)
		{
			rect = ContentStore.Objects.sheet.SourceRectangle(img);
		}
		public void Update()
		{
			frame = (frame + 1) % TOTAL_TIME;
		}
		public void Draw(SpriteBatch batch, Map.Mapping mapping)
		{
			// Scale follows map zoom relative to BIG_SCALE and is then quadrupled.
			Vector2 scale = new Vector2(mapping.Scale / (float)GameObject.BIG_SCALE);
			
			scale *= 4.0f;
			
			Vector2 scrpos = mapping.MapToScreen(pos, false);
			// An off-screen target gets the edge arrow only while scale is at most 1; otherwise
			// nothing is drawn.
			if (scrpos.X < 0.0f || scrpos.X > Global.screenWidth ||
				scrpos.Y < 0.0f || scrpos.Y > Global.screenHeight)
			{
				// draw it pointing at the object
				if (scale.X <= 1.0f)
					DrawOffScreen(batch, scrpos, scale);
				return;
			}
			
			Vector p = pos;
			Vector2 origin = new Vector2(rect.Width / 2, rect.Height);
			float rotate = 0.0f;
			
			{
				// Sway is a full sine over 120 frames, shifted 15 frames, giving up to ±0.2
				// radians of tilt.
				int anglef = frame - (BOUNCE_TIME / 2);
				if (anglef < 0)
					anglef += TOTAL_TIME;

				float t = (float)Math.Sin((Math.PI * 2.0f) * anglef / TOTAL_TIME);
				rotate -= t * 0.2f;
			}

			if (frame < AIR_TIME || (frame > (AIR_TIME + BOUNCE_TIME) && frame < (AIR_TIME + BOUNCE_TIME + BOUNCE_TIME)))
			{
				int offsetf;
				if (frame < AIR_TIME)
					offsetf = frame;
				else
					offsetf = frame - AIR_TIME + BOUNCE_TIME;

				float t = (float)Math.Sin(Math.PI * offsetf / BOUNCE_TIME);
				// X widens and Y shrinks by the same factor, up to 1.4 at mid-squash.
				scale.X *= 1.0f + 0.4f * t;
				scale.Y /= 1.0f + 0.4f * t;
			}
			else if (frame < AIR_TIME + BOUNCE_TIME)
			{
				int offsetf = frame - AIR_TIME;
				
				float t = (float)Math.Sin(Math.PI * offsetf / BOUNCE_TIME);
				// Hop peaks mid-phase at 4 BIG_SCALE units up and 1 unit sideways.
				p.x -= (int)(1.0f * GameObject.BIG_SCALE * t);
				p.y -= (int)(4.0f * GameObject.BIG_SCALE * t);
			}
			else
			{
				int offsetf = frame - (AIR_TIME + BOUNCE_TIME + BOUNCE_TIME);
				
				float t = (float)Math.Sin(Math.PI * offsetf / BOUNCE_TIME);
				p.x += (int)(1.0f * GameObject.BIG_SCALE * t);
				p.y -= (int)(4.0f * GameObject.BIG_SCALE * t);
			}
			
			Vector2 screen = mapping.MapToScreen(p, false);
			batch.Draw(ContentStore.Objects.sheet.Texture, screen, rect, Color.White,
				mapping.Angle + rotate, origin, scale, SpriteEffects.None, 0.0f);
		}
		void DrawOffScreen(SpriteBatch batch, Vector2 scrpos, Vector2 scale)
		{
			Vector2 origin = new Vector2(rect.Width / 2,
					rect.Height);
			// Direction from screen centre to the target; the arrow is placed on a rectangle inset
			// 50 pixels from the screen edges.
			Vector2 offsize = scrpos - Global.centreScreen;
			float angle = Global.VectorToAngle2(offsize);
			
			float half_oscrw = Global.screenWidth / 2.0f - ARROW_OFFSCR_PAD;
			float half_oscrh = Global.screenHeight / 2.0f - ARROW_OFFSCR_PAD;

			float yoff = (float)(half_oscrh * Math.Tan(angle));
			float xoff = (float)(half_oscrw / Math.Tan(angle));
			
			// yoff is used as the horizontal offset along the top or bottom edge, and xoff as the
			// vertical offset along a side edge.
			if (yoff > -half_oscrw && yoff < half_oscrw)
			{
				if (angle > -MathHelper.PiOver2 && angle < MathHelper.PiOver2)
					scrpos = new Vector2(Global.screenWidth / 2 + yoff, ARROW_OFFSCR_PAD);
				else
					scrpos = new Vector2(Global.screenWidth / 2 - yoff, Global.screenHeight - ARROW_OFFSCR_PAD);
			}
			else
			{
				if (angle > 0.0f)
					scrpos = new Vector2(Global.screenWidth - ARROW_OFFSCR_PAD, Global.screenHeight / 2 - xoff);
				else
					scrpos = new Vector2(ARROW_OFFSCR_PAD, Global.screenHeight / 2 + xoff);
			}
			
			batch.Draw(ContentStore.Objects.sheet.Texture, scrpos, rect, Color.White,
				angle + MathHelper.Pi, origin, scale, SpriteEffects.None, 0.0f);
		}
	}
}

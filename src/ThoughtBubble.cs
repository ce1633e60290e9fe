/*
 * Shows a thought bubble made of drifting blobs, with paged text typed into it. Update drives the
 * sequence and returns true once it is finished. The bubble grows in as emergecount climbs from
 * -50 to 20. Text is then revealed one character per frame. A jump or gate button first completes
 * the page, then moves on, and after the last page ends the sequence. At the end the text fades,
 * then the bubble shrinks 2 per frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	partial class ThoughtBubble
	{
		SpriteBatch batch;
		
		BubbleBlob[] bubbles;
		Vector2 tl;
		Vector2 br;

		const int EMERGE_START = -50;
		const int EMERGE_END = 20;
		int emergecount;
		bool emerge;

		string[] pages;
		int page;
		int textpos;
		float textalpha;

		readonly Vector2 TEXT_OFFSET = new Vector2(40, 16);
		float TextSize { get { return 0.5f * Global.ScreenScaleF; } }

		//Main player's thoughts
		public ThoughtBubble(string text)
		{
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);

			tl = new Vector2(200 * Global.ScreenScaleF, 80 * Global.ScreenScaleF);
			br = new Vector2(Global.screenWidth - 200 * Global.ScreenScaleF, 240 * Global.ScreenScaleF);
			// Area in unscaled pixels, giving one blob per 768: an 880x160 rectangle gives 183
			// blobs.
			float area = (br.X - tl.X) / Global.ScreenScaleF * (br.Y - tl.Y) / Global.ScreenScaleF;
			//768 = 32x24
			bubbles = new BubbleBlob[(int)area/768];

			for (int i=0; i<bubbles.Length; i++)
				bubbles[i] = new BubbleBlob(tl, br);

			emergecount = EMERGE_START;
			emerge = true;

			FindPages(text);
			page = 0;
			textpos = 0;
			textalpha = 1;
		}

		public bool Update()
		{
			for (int i=0; i<bubbles.Length; i++)
				bubbles[i].Update();

			if (emerge)
			{
				if (emergecount < EMERGE_END)
					emergecount++;
				else
					textpos++;

				//Escape key
				if (Input.ButtonHit(Input.Button.Jump, true, true) || Input.ButtonHit(Input.Button.GateLeft, true, true) || Input.ButtonHit(Input.Button.GateRight, true, true))
				{
					// The first press completes the page, the next press moves on, and on the last
					// page it starts the fade-out.
					if (textpos < pages[page].Length + EMERGE_END)
						textpos = pages[page].Length + EMERGE_END;
					else if (page == pages.Length - 1)
						emerge = false;
					else
					{
						page ++;
						textpos = 0;
					}
				}
			}
			else
			{
				if (textalpha > 0)
					textalpha -= 0.1f;
				else
				{
					// From 20 to -50 in steps of 2 takes 35 frames.
					if ((emergecount -= 2) <= EMERGE_START)
						return true;
				}
			}

			return false;
		}

		public void Draw()
		{
			batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			for (int i=0; i<bubbles.Length; i++)
				bubbles[i].Draw(batch, ContentStore.HUD.thoughtbubble[1], emergecount - EMERGE_END);

			batch.End();
			batch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

			for (int i=0; i<bubbles.Length; i++)
				bubbles[i].Draw(batch, ContentStore.HUD.thoughtbubble[0], emergecount);

			batch.End();
			
			//Center the text inside the bubble
			string[] lines = pages[page].Split('\n');
			int gap = 0;
			// Counts empty lines at the end of the page and moves the text down half a line for
			// each one, centring it vertically.
			for (; lines[PAGE_LINES - 1 - gap] == ""; gap++);
			Vector2 drawpos = tl + TEXT_OFFSET;
			drawpos.Y += gap * (Global.gamefont.LineSpacing * TextSize /2);

			Color color = new Color(0, 0, 0, textalpha);
			// The typed-out prefix; textpos can run past the page length, so it is clamped.
			string text = pages[page].Substring(0, System.Math.Min(textpos, pages[page].Length));
			batch.Begin();
			TextMan.DrawText(Global.gamefont, batch, text, drawpos, color, 0, TextSize, TextMan.DrawFlags.None);
			batch.End();
		}

		class BubbleBlob
		{
			const float MAX_SPEED = 0.4f;
			const float TURN_SPEED = 0.02f;
			Vector2 pos;
			Vector2 vector;
			Vector2 tl;
			Vector2 br;

			public BubbleBlob(Vector2 tl, Vector2 br)
			{
				pos.X = tl.X + (br.X - tl.X) * Global.RndFloat();
				pos.Y = tl.Y + (br.Y - tl.Y) * Global.RndFloat();
				
				vector.X = MAX_SPEED * (2 * Global.RndFloat() - 1);
				vector.Y = MAX_SPEED * (2 * Global.RndFloat() - 1);

				this.tl = tl;
				this.br = br;
			}

			public void Update()
			{
				pos += vector;

				if (pos.X < tl.X)
				{
					// Outside the rectangle, velocity is nudged back inward by 0.02 per frame and
					// capped at 0.4, so blobs drift softly instead of bouncing.
					if ((vector.X += TURN_SPEED) > MAX_SPEED)
						vector.X = MAX_SPEED;
				}
				if (pos.X > br.X)
				{
					if ((vector.X -= TURN_SPEED) < -MAX_SPEED)
						vector.X = -MAX_SPEED;
				}

				if (pos.Y < tl.Y)
				{
					if ((vector.Y += TURN_SPEED) > MAX_SPEED)
						vector.Y = MAX_SPEED;
				}
				if (pos.Y > br.Y)
				{
					if ((vector.Y -= TURN_SPEED) < -MAX_SPEED)
						vector.Y = -MAX_SPEED;
				}
			}

			public void Draw(SpriteBatch batch, GameTex tex, int emerge)
			{
				float alpha = Alpha(emerge);
				Color colour = new Color(alpha, alpha, alpha, alpha);

				tex.Draw(batch, pos, colour, 0, tex.Centre, Global.ScreenScaleF, SpriteEffects.None, 0);
			}

			float Alpha(int emerge)
			{
				// Past 30 every blob is fully shown. Below that, a visible radius grows from the
				// centre, from 0 at emerge 0 to half the diagonal at 30.
				if (emerge > 30)
					return 1;

				Vector2 centre = (tl + br) / 2;
				Vector2 vect = pos - centre;
				float maxdist = (tl - br).Length() / 2;
				float effmax = maxdist * emerge / 30f;
				float diff = vect.Length() - effmax;
				// Blobs fade out over 800 scaled pixels beyond that radius. A negative emerge
				// gives a negative radius, so blobs fade even at the centre.
				if (diff > 800 * Global.ScreenScaleF)
					return 0;
				else if (diff < 0)
					return 1;
				else
					return (1 - diff / (800 * Global.ScreenScaleF));
			}
		}
	}
}

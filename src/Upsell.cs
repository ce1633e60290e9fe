/*
 * Purchase screen shown in trial mode. It plays a looping video and offers two items, buy and
 * quit, whose text scales ease toward a larger size when selected. Update returns a SceneChange.
 * It returns Quit or Title after disposing the video player, and also disposes the batch on the
 * way to Title. Draw tiles a background, then draws the video, title, items and five info lines,
 * each with a drop shadow.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Gateways
{
	class Upsell : IScene
	{
		VideoPlayer player;
		SpriteBatch batch;

		/// <summary>
		/// One entry per item; its length is the item count for Update and MouseOverItem, and
		/// indexes the items array in Draw.
		/// </summary>
		float[] scales;
		int selected;
		
		const float SCALE = 0.5f;
		const float BIG_SCALE = 0.7f;
		
		/// <summary>
		/// Screen Y of the first item; later items sit 64 scaled pixels lower each.
		/// </summary>
		float TopItemPos { get { return 288.0f * Global.ScreenScaleF; } }
		
		public Upsell()
		{
			player = new VideoPlayer();
			player.Play(ContentStore.upsellvideo);
			player.IsLooped = true;
			
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
			
			scales = new float[] { 0.5f, 0.5f };
		}
		
		public SceneChange Update()
		{
			// keyboard input
			if (Input.ButtonHit(Input.Button.MenuUp, true, true))
			{
				if (selected > 0)
				{
					selected--;
				}
			}
			if (Input.ButtonHit(Input.Button.MenuDown, true, true))
			{
				if (selected < scales.Length - 1)
				{
					selected++;
				}
			}

			if (Input.ButtonHit(Input.Button.MenuSelect, true, true) ||
				(Input.MouseButtonClick(true, true) && MouseOverItem(selected)))
			{
				if (selected == 0)
					Guide.ShowMarketplace(Input.player.Value);
				else if (selected == 1)
				{
					// The video player is disposed on each exit path before the scene changes; the
					// batch when the scene is left for the title.
					player.Dispose();
					return SceneChange.Quit;
				}
			}

			// Also leaves for the title as soon as Global.IsTrialMode is false, without any input.
			if (Input.ButtonHit(Input.Button.MenuBack, true, true) || !Global.IsTrialMode)
			{
				player.Dispose();
				batch.Dispose();
				return SceneChange.Title;
			}

			for (int i = 0; i < scales.Length; i++)
			{
				// Each frame closes 1/8 of the gap to the target: one step from 0.5 toward 0.7
				// gives 0.525.
				if (i == selected)
					scales[i] += (BIG_SCALE - scales[i]) / 8;
				else
					scales[i] += (SCALE - scales[i]) / 8;
				
				if (i != selected && Input.MouseMoved && MouseOverItem(i))
					selected = i;
			}
			
			return SceneChange.None;
		}
		
		bool MouseOverItem(int i)
		{
			// Hit box spans 100–400 scaled pixels in X and ±32 around the item's centre in Y.
			float pos = TopItemPos + 64 * Global.ScreenScaleF * i;
			
			return (Input.MousePos.X > 100 * Global.ScreenScaleF && 
				Input.MousePos.X < 400 * Global.ScreenScaleF &&
				Input.MousePos.Y > pos - 32 * Global.ScreenScaleF &&
				Input.MousePos.Y < pos + 32 * Global.ScreenScaleF);
		}
		
		public void Draw()
		{
			batch.Begin();
			
			// draw back
			Texture2D back = ContentStore.Title.upsellback;
			// Tiles from the top-left corner; the last row and column may run past the screen
			// edge.
			for (int y = 0; y < Global.screenHeight; y += back.Height)
			{
				for (int x = 0; x < Global.screenWidth; x += back.Width)
				{
					batch.Draw(back, new Vector2(x, y), Color.White);
				}
			}
			
			// draw player
			Texture2D video = player.GetTexture();
			Vector2 videopos = new Vector2(Global.screenWidth / 2f + 224 * Global.ScreenScaleF, 304 * Global.ScreenScaleF);
			// Centre origin, so the video is centred on videopos and scaled by ScreenScaleF.
			Vector2 centre = new Vector2(video.Width / 2, video.Height / 2);
			batch.Draw(video, videopos, null, Color.White, 0.0f, centre, Global.ScreenScaleF, SpriteEffects.None, 0.0f);
			
			Vector2 titlepos = new Vector2(Global.screenWidth / 2f, 64 * Global.ScreenScaleF);
			DrawDropText(titlepos, TextMan.GetText("UPSELL_TITLE"), new Color(0.0f, 0.6f, 1.0f),
				0.7f * Global.ScreenScaleF, TextMan.DrawFlags.HorCentre);
			
			Vector2 itempos = new Vector2(Global.screenWidth / 2f - 320 * Global.ScreenScaleF, TopItemPos);
			string[] items = { "MENU_BUYGAME", "MENU_QUIT" };
			
			for (int i = 0; i < scales.Length; i++)
			{
				Color curcol = new Color(0.0f, 0.6f, 1.0f);
				if (i == selected)
					curcol = new Color(0.4f, 0.0f, 1.0f);

				DrawDropText(itempos, TextMan.GetText(items[i]), curcol, scales[i] * Global.ScreenScaleF,
					TextMan.DrawFlags.Centred);
				itempos.Y += 64 * Global.ScreenScaleF;
			}
			
			// draw info
			for (int i = 0; i < 5; i++)
			{
				Vector2 pos = new Vector2(160 * Global.ScreenScaleF, (512f + 32f * i) * Global.ScreenScaleF);
				
				// Keys UPSELL_00 to UPSELL_04, one line every 32 scaled pixels.
				string text = TextMan.GetText("UPSELL_" + i.ToString("00"));
				
				DrawDropText(pos, text, new Color(0.0f, 0.6f, 1.0f), 0.4f * Global.ScreenScaleF,
					TextMan.DrawFlags.None);
			}
			
			batch.End();
		}
		
		private void DrawDropText(Vector2 pos, string text, Color color, float scale, TextMan.DrawFlags flags)
		{
			// Black copy offset 2 pixels down and right, drawn first so the coloured text sits on
			// top.
			TextMan.DrawText(Global.gamefont, batch, text, pos + new Vector2(2, 2),
				Color.Black, 0.0f, scale, flags);
			TextMan.DrawText(Global.gamefont, batch, text, pos,
				color, 0.0f, scale, flags);
		}
	}
}

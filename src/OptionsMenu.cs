/*
 * Options menu. Update reads menu buttons and the mouse each tick to move the selection, change
 * volumes, difficulty and toggles, and pick a screen resolution. Draw renders one row per item,
 * with the value next to its label. The constructor builds the list of distinct display sizes and
 * finds the current size within it. Update returns the caller's back action on MenuBack; otherwise
 * it defers to the base menu.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Gateways
{
	class OptionsMenu : MenuBase
	{
		/// <summary>
		/// Supplied by the caller and returned from Update when MenuBack is hit.
		/// </summary>
		MenuBase.Action back;
		
		// menu options indicies
		const int ITEM_SOUND = 0;
		const int ITEM_MUSIC = 1;
		const int ITEM_DIFFICULTY = 2;
		const int ITEM_RUMBLE = 3;
		const int ITEM_AUTOSAVE = 4;
		const int ITEM_FULLSCREEN = 5;
		const int ITEM_RESOLUTION = 6;

		/// <summary>
		/// selected indexes the ITEM_ constants; numitems bounds both keyboard movement and the
		/// draw loop.
		/// </summary>
		int selected;
		int numitems;

		/// <summary>
		/// Each entry is {width, height}, unique, in the order the adapter lists its modes.
		/// </summary>
		List<int[]> resolutions;
		/// <summary>
		/// Index into resolutions of the current screen size; it stays 0 if that size is not
		/// listed.
		/// </summary>
		int screenres;

		bool mainmenu;
		
		public OptionsMenu(MenuBase.Action back, bool mainmenu)
		{
			Init(new Vector2(896.0f, 280.0f));
			
			numitems = 5;

			resolutions = new List<int[]>();
			foreach (DisplayMode mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
			{
				bool dupe = false;
				// A DisplayMode also carries a surface format, so one size can appear more than
				// once; the scan keeps the first.
				for (int i = 0; i < resolutions.Count; i++)
				{
					if (resolutions[i][0] == mode.Width && resolutions[i][1] == mode.Height)
						dupe = true;
				}
				if (!dupe)
				{
					// Recorded before Add, so resolutions.Count equals the index the new entry is
					// about to take.
					if (Global.screenWidth == mode.Width && Global.screenHeight == mode.Height)
						screenres = resolutions.Count;
					resolutions.Add(new int[] { mode.Width, mode.Height });
				}
			}
			
			this.back = back;
			this.mainmenu = mainmenu;
		}
		
		public override MenuBase.Action Update()
		{
			if (Input.ButtonHit(Input.Button.MenuUp, true, true))
			{
				// Selection stops at the ends rather than wrapping.
				if (selected > 0)
				{
					selected--;
					NewAngle();
					Global.soundman.PlaySound("Menu_Change");
				}
			}
			if (Input.ButtonHit(Input.Button.MenuDown, true, true))
			{
				if (selected < numitems - 1)
				{
					selected++;
					NewAngle();
					Global.soundman.PlaySound("Menu_Change");
				}
			}

			if (Input.ButtonHit(Input.Button.MenuRight, true, false) || (Input.MouseButtonClick(true, false) && MouseOverItem(selected)))
			{
				if (selected == ITEM_SOUND)
				{
					// Volumes stay within 0–255 and move by one per hit; DrawBars shows them in
					// blocks of 16.
					if (Global.soundman.SoundVolume < 255)
						Global.soundman.SoundVolume += 1;
				}
				else if (selected == ITEM_MUSIC)
				{
					if (Global.soundman.MusicVolume < 255)
						Global.soundman.MusicVolume += 1;
				}
			}
			if (Input.ButtonHit(Input.Button.MenuLeft, true, false) || (Input.MouseButtonClick(false, false) && MouseOverItem(selected)))
			{
				if (selected == ITEM_SOUND)
				{
					if (Global.soundman.SoundVolume > 0)
						Global.soundman.SoundVolume -= 1;
				}
				else if (selected == ITEM_MUSIC)
				{
					if (Global.soundman.MusicVolume > 0)
						Global.soundman.MusicVolume -= 1;
				}
			}

			// difficulty
			if (Input.ButtonHit(Input.Button.MenuRight, true, true))
			{
				// Difficulty changes only from the main menu; 0 is drawn as normal and any other
				// value as hard.
				if (selected == ITEM_DIFFICULTY && mainmenu &&
					GameProgress.SaveGame.difficulty < 1)
				{
					Global.soundman.PlaySound("Menu_Change");
					GameProgress.SaveGame.difficulty++;
				}
			}
			if (Input.ButtonHit(Input.Button.MenuLeft, true, true))
			{
				if (selected == ITEM_DIFFICULTY && mainmenu &&
					GameProgress.SaveGame.difficulty > 0)
				{
					Global.soundman.PlaySound("Menu_Change");
					GameProgress.SaveGame.difficulty--;
				}
			}

			// handle toggling
			if (Input.ButtonHit(Input.Button.MenuSelect, true, true) ||
				(Input.MouseButtonClick(true, true) && MouseOverItem(selected)))
			{
				// rumble toggle
				if (selected == ITEM_RUMBLE)
				{
					Global.soundman.PlaySound("Menu_Select");
					GameProgress.SaveGame.rumble = !GameProgress.SaveGame.rumble;
				}
				
				// autosave options
				if (selected == ITEM_AUTOSAVE)
				{
					Global.soundman.PlaySound("Menu_Select");
					GameProgress.SaveGame.autosave = !GameProgress.SaveGame.autosave;
				}

				// difficulty toggling
				if (selected == ITEM_DIFFICULTY && mainmenu)
				{
					Global.soundman.PlaySound("Menu_Select");
					// 1 - d flips between 0 and 1.
					GameProgress.SaveGame.difficulty = 1 - GameProgress.SaveGame.difficulty;
				}
				
				// fullscreen
				if (selected == ITEM_FULLSCREEN)
				{
					Global.soundman.PlaySound("Menu_Select");
					Global.graphics.ToggleFullScreen();
				}
			}
			
			// handle resolution options
			if (Input.ButtonHit(Input.Button.MenuRight, true, true) &&
				selected == ITEM_RESOLUTION && screenres < resolutions.Count - 1)
			{
				Global.soundman.PlaySound("Menu_Change");
				screenres++;
			}
			if (Input.ButtonHit(Input.Button.MenuLeft, true, true) &&
				selected == ITEM_RESOLUTION && screenres > 0)
			{
				Global.soundman.PlaySound("Menu_Change");
				screenres--;
			}
			if (Input.ButtonHit(Input.Button.MenuSelect, true, true) &&
				selected == ITEM_RESOLUTION && resolutions.Count > 0)
			{
				Global.soundman.PlaySound("Menu_Select");
				
				// Preferred back-buffer size takes effect only when ApplyChanges is called.
				Global.graphics.PreferredBackBufferWidth = resolutions[screenres][0];
				Global.graphics.PreferredBackBufferHeight = resolutions[screenres][1];
				Global.graphics.ApplyChanges();
			}
			
			if (Input.ButtonHit(Input.Button.MenuBack, true, true))
			{
				Global.soundman.PlaySound("Menu_Back");
				return back;
			}
			
			// Hover changes the selection only while Input.MouseMoved is true, so a still cursor
			// does not override keyboard movement.
			for (int i = 0; i < numitems; i++)
			{
				if (i != selected && Input.MouseMoved && MouseOverItem(i))
				{
					selected = i;
					NewAngle();
				}
			}
			
			return base.Update();
		}
		
		public override void Draw()
		{
			base.Draw();
			
			batch.Begin();
			
			Color defcol;
			
			// draw options menu
			for (int i = 0; i < numitems; i++)
			{
				Vector2 pos = GetItemPos(i);
				string text = "";
				
				if (selected == i)
					defcol = Color.Yellow;
				else
					defcol = Color.White;

				if (i == ITEM_SOUND)
				{
					text = TextMan.GetText("MENU_SOUNDVOL");
					Vector2 barpos = pos + new Vector2(30.0f, -8.0f);
					DrawBars(barpos, Global.soundman.SoundVolume, 0);
				}
				else if (i == ITEM_MUSIC)
				{
					text = TextMan.GetText("MENU_MUSICVOL");
					Vector2 barpos = pos + new Vector2(30.0f, -8.0f);
					DrawBars(barpos, Global.soundman.MusicVolume, 3);
				}
				else if (i == ITEM_DIFFICULTY)
				{
					text = TextMan.GetText("MENU_DIFFICULTY");
					string diff;
					
					if (GameProgress.SaveGame.difficulty == 0)
						diff = TextMan.GetText("MENU_DIFF_NORMAL");
					else
						diff = TextMan.GetText("MENU_DIFF_HARD");
					
					// Outside the main menu the row is drawn at half brightness with
					// MENU_DIFF_MESSAGE appended, matching Update, which ignores changes there.
					if (!mainmenu)
					{
						defcol = new Color(defcol.R / 2, defcol.G / 2, defcol.B / 2);
						diff = diff + "  " + TextMan.GetText("MENU_DIFF_MESSAGE");
					}
					else if (selected == i)
					{
						// Arrows show only the directions still available: at 0 just ">", at 1
						// just "<".
						if (GameProgress.SaveGame.difficulty > 0)
							diff = "< " + diff;
						if (GameProgress.SaveGame.difficulty < 1)
							diff = diff + " >";
					}

					DrawText(diff, pos + new Vector2(30.0f, 0.0f),
						defcol, 0.6f, TextMan.DrawFlags.VerCentre);
				}
				else if (i == ITEM_RUMBLE)
				{
					text = TextMan.GetText("MENU_RUMBLE");
					// Index 1 is the checked texture and 0 the unchecked one.
					GameTex tex = ContentStore.Title.checks[GameProgress.SaveGame.rumble ? 1 : 0];
					Vector2 texpos = pos + new Vector2(40.0f, -8.0f);
					DrawTex(tex, texpos, Color.White, tex.Centre, 0.7f);
				}
				else if (i == ITEM_AUTOSAVE)
				{
					text = TextMan.GetText("MENU_AUTOSAVE");
					GameTex tex = ContentStore.Title.checks[GameProgress.SaveGame.autosave ? 1 : 0];
					Vector2 texpos = pos + new Vector2(40.0f, -8.0f);
					DrawTex(tex, texpos, Color.White, tex.Centre, 0.7f);
				}
				else if (i == ITEM_FULLSCREEN)
				{
					text = TextMan.GetText("MENU_FULLSCREEN");
					GameTex tex = ContentStore.Title.checks[Global.graphics.IsFullScreen ? 1 : 0];
					Vector2 texpos = pos + new Vector2(40.0f, -8.0f);
					DrawTex(tex, texpos, Color.White, tex.Centre, 0.7f);
				}
				else if (i == ITEM_RESOLUTION && resolutions.Count > 0)
				{
					text = TextMan.GetText("MENU_SCREENSIZE");
					string res = resolutions[screenres][0] + " x " + resolutions[screenres][1];
					if (resolutions[screenres][0] == 1280 && resolutions[screenres][1] == 720)
						res = res + " " + TextMan.GetText("MENU_RECOMMENDED");
					
					DrawText(res, pos + new Vector2(30.0f, 0.0f),
						Color.White, 0.6f, TextMan.DrawFlags.VerCentre);
				}

				// Labels are centred on the row position; values are drawn 30 to 40 pixels to the
				// right of it.
				DrawText(text, pos, defcol, 
					0.6f, TextMan.DrawFlags.VerCentre | TextMan.DrawFlags.HorCentre);
			}
			
			batch.End();
		}
		
		/// <summary>
		/// Draws one bar per 16 volume units, 32 pixels apart. Each bar cycles to the next
		/// animation frame. The final partial bar fades: volume 40 gives bars at 40, 24 and 8, and
		/// the third has alpha 8/16. Volume 255 gives 16 bars, the last at alpha 15/16.
		/// </summary>
		void DrawBars(Vector2 pos, int count, int frame)
		{
			SpriteSheetAnimation anim = ContentStore.Title.bars;
			float r = 0.0f, b = 1.0f;
			
			while (count > 0)
			{
				GameTex tex = anim[frame];
				float a = 1.0f;
				if (count < 16)
					a = (float)count / 16;
				
				// Red rises and blue falls by 1/16 per bar, so the fourth bar has r = 3/16 and b =
				// 13/16, scaled by alpha.
				DrawTex(tex, pos, new Color(r * a, 0.0f, b * a, a), tex.Centre, 0.7f);
				
				pos.X += 32;
				frame = (frame + 1) % anim.Length;
				count -= 16;
				
				r += 1.0f / 16;
				b -= 1.0f / 16;
			}
		}
		
		bool MouseOverItem(int i)
		{
			Vector2 pos = GetItemPos(i);
			// The band is ±30 around the row centre, and rows are 60 apart, so adjacent bands meet
			// without overlapping.
			return MouseOver(pos.Y - 30.0f, pos.Y + 30.0f);
		}
		
		Vector2 GetItemPos(int i)
		{
			// Rows start at y = -110 and step by 60: row 2 sits at (-150, 10), row 4 at (-150,
			// 130).
			float top_item = -110;
			top_item += 60 * i;
			
			return new Vector2(-150, top_item);
		}
	}
}

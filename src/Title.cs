/*
 * Drives the title scene: press start and sign-in, loading save data, the load menu, then the main
 * menu, whose actions become scene changes. When mainmenu exists it takes over Update and Draw;
 * otherwise loadmenu does if it exists; otherwise the press-start screen runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using SpriteSheetRuntime;

namespace Gateways
{
	class Title : TitleBase
	{
		public Title(bool mainmenu)
		{
			// Passing true skips straight to the main menu.
			if(mainmenu) this.mainmenu = new MainMenu();
		}

		public override SceneChange Update()
		{
			base.Update();

			Global.soundman.PlayMusic(ContentStore.Music.title);

			// Check main menu
			if(mainmenu != null)
			{
				MainMenu.Action action = mainmenu.Update();
				if(action == MainMenu.Action.StartGame) return SceneChange.Game;
				if(action == MainMenu.Action.Quit)
				{
					if(!Global.IsTrialMode)
					{
						return SceneChange.Quit;
					}
					else
					{
						// In trial mode, Quit leads to the upsell scene when the gamer may buy
						// content, and quits otherwise.
						if(Input.GetGamer().Privileges.AllowPurchaseContent) return SceneChange.Upsell;
						else return SceneChange.Quit;
					}
				}
				return SceneChange.None;
			}

			// Check loading
			if(loadmenu != null)
			{
				if(loadmenu.Update())
				{
					loadmenu = null;
					// The volumes come from the save data that UpdateTitle loaded, and are applied
					// before the main menu opens.
					Global.soundman.SoundVolume = GameProgress.SaveGame.SoundVolume;
					Global.soundman.MusicVolume = GameProgress.SaveGame.MusicVolume;
					mainmenu = new MainMenu();
				}
				return SceneChange.None;
			}

			// Update title
			return UpdateTitle();
		}

		public SceneChange UpdateTitle()
		{
			// Load data
			if(Input.player != null && (Global.device != null || !Global.usedevice))
			{
				GameProgress.Load();
				loadmenu = new LoadMenu();
				return SceneChange.None;
			}

			// Listen for input
			PlayerIndex? player = Input.AnyonePressedStart();
			if(player != null)
			{
				signin = player;

				// Show sign-in dialog if not already signed in
				if(!Input.PlayerSignedIn(player.Value) && Global.OpenGuide())
				{
					Guide.ShowSignIn(1, false);
					Global.CloseGuide();
				}
			}

			// signin is kept across updates, so the player is set on whichever later frame finds
			// that sign-in complete.
			if(signin != null && Input.PlayerSignedIn(signin.Value))
			{
				Global.usedevice = true;
				Input.SetPlayer(signin);
			}

			return SceneChange.None;
		}

		public override void Draw()
		{
			base.Draw();

			// Main menu
			if(mainmenu != null)
			{
				mainmenu.Draw();
				return;
			}

			// Loading menu
			if(loadmenu != null)
			{
				loadmenu.Draw();
				return;
			}

			// "Press start" text
			batch.Begin();
			Vector2 pos = new Vector2(Global.screenWidth / 2f, Global.screenHeight - 180);
			TextMan.DrawText(Global.gamefont, batch, TextMan.GetText("PRESS_START"), pos, Color.White, 0.0f, 0.5f, TextMan.DrawFlags.Centred);
			batch.End();
		}

		private PlayerIndex? signin = null;
		private LoadMenu loadmenu = null;
		private MainMenu mainmenu = null;
	}
}

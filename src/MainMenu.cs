/*
 * Top-level menu that builds its items from save and trial state and hands control to one submenu
 * at a time. Update returns StartGame when the first item is chosen, returns Quit for the quit
 * item, and opens the marketplace for the buy item. Once trial mode ends it rebuilds its items.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Gateways
{
	class MainMenu : ItemMenuBase
	{
		public enum Action { None, StartGame, Quit }


		MenuBase submenu;
		bool lastdemo;


		public MainMenu()
		{
			Init();

			Back = new MenuBase.Action(MenuBase.Action.Type.None, null);

			Start();

			// for updating menu when trial mode is bought
			lastdemo = Global.IsTrialMode;
		}

		void Init()
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<MenuBase.Action> actions = new System.Collections.Generic.List<MenuBase.Action>();

			// start/resume game
			if (GameProgress.SaveGame.NewSave)
			{
				list.Add("MENU_STARTGAME");
			}
			else
			{
				list.Add("MENU_CONTINUE");
			}
			// A NewMenu action with a null menu is how Update recognises the start item and
			// returns StartGame instead of opening a submenu.
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null));

			// options
			list.Add("MENU_OPTIONS");
			// Each submenu gets a NewMenu action with a null menu as its back action; when a
			// submenu returns that action, Update clears the submenu and restarts this menu.
			MenuBase options = new OptionsMenu(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null), true);
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, options));

			// controls
			list.Add("MENU_CONTROLS");
			MenuBase controls = new ControlsMenu(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null));
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, controls));

			// help
			list.Add("MENU_HELP");
			MenuBase help = new HelpMenu(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null));
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, help));

			// buy
			if (Global.IsTrialMode && Input.GetGamer().Privileges.AllowPurchaseContent)
			{
				list.Add("MENU_BUYGAME");
				actions.Add(new MenuBase.Action(MenuBase.Action.Type.BuyGame, null));
			}

			// other games
			list.Add("MENU_OTHERGAMES");
			MenuBase othergames = new OtherGamesMenu(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null));
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, othergames));

			// quit
			list.Add("MENU_QUIT");
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.Quit, null));

			Init(null, null, list.ToArray(), actions.ToArray());
		}

		public Action Update()
		{
			if (submenu != null)
			{
				// While a submenu is open only it is updated, and action types other than NewMenu
				// that it returns are ignored here.
				MenuBase.Action subaction = submenu.Update();
				if (subaction.type == MenuBase.Action.Type.NewMenu)
				{
					submenu = subaction.newmenu;
					if (submenu != null)
					{
						submenu.Start();
					}
					else
					{
						Start();
					}
				}
			}
			else
			{
				MenuBase.Action action = base.Update();
				if (action.type == MenuBase.Action.Type.NewMenu)
				{
					submenu = action.newmenu;
					if (action.newmenu != null)
					{
						submenu.Start();
					}
					else
					{
						return Action.StartGame;
					}
				}
				else if (action.type == MenuBase.Action.Type.BuyGame)
				{
					if (Input.GetGamer().Privileges.AllowPurchaseContent)
					{
						Guide.ShowMarketplace(Input.player.Value);
					}
				}
				else if (action.type == MenuBase.Action.Type.Quit)
				{
					return Action.Quit;
				}
			}

			// in case the user has just bought the game
			if (lastdemo && !Global.IsTrialMode)
			{
				Global.Map.UpdateDemoState();

				// update options
				Init();

				lastdemo = false;
			}

			return Action.None;
		}

		public override void Draw()
		{
			// Only the active layer is drawn.
			if (submenu != null)
			{
				submenu.Draw();
			}
			else
			{
				base.Draw();
			}
		}
	}
}

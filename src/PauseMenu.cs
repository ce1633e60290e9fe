/*
 * Pause menu that lists six entries and hands control to at most one open submenu at a time. While
 * a submenu is open, Update and Draw go to it instead of the base menu. A submenu that returns
 * NewMenu with a null menu gives control back here, and Start is called again. At top level,
 * NewMenu with null (from Resume or Back) reports Resume, and Quit reports Quit.
 */
using System.Collections.Generic;

namespace Gateways
{
	class PauseMenu : ItemMenuBase
	{
		public enum Action { None, Resume, Quit }
		MenuBase submenu;

		public PauseMenu()
		{
			//Submenus
			MenuBase options = new OptionsMenu(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null), false);
			MenuBase controls = new ControlsMenu(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null));
			MenuBase otherGames = new OtherGamesMenu(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null));
			MenuBase help = new HelpMenu(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null));


			List<string> strings = new List<string>();
			List<MenuBase.Action> actions = new List<MenuBase.Action>();
			strings.Add("MENU_RESUME");
			// A null target here means "resume": Update turns it into Action.Resume instead of
			// opening a submenu.
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, null));
			strings.Add("MENU_OPTIONS");
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, options));
			strings.Add("MENU_CONTROLS");
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, controls));
			strings.Add("MENU_HELP");
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, help));
			strings.Add("MENU_OTHERGAMES");
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.NewMenu, otherGames));
			strings.Add("MENU_EXIT");
			actions.Add(new MenuBase.Action(MenuBase.Action.Type.Quit, null));

			// The strings and actions lists are built in parallel, so entry i's label pairs with
			// action i.
			Init(null, null, strings.ToArray(), actions.ToArray());

			//Back action
			Back = new MenuBase.Action(MenuBase.Action.Type.NewMenu, null);
			
			Start();
		}

		public new Action Update()
		{
			if (submenu != null)
			{
				MenuBase.Action result = submenu.Update();

				if (result.type == MenuBase.Action.Type.NewMenu)
				{
					// A submenu can hand over straight to another menu; a null target returns
					// here, and Start re-initialises this menu.
					submenu = result.newmenu;
					if (submenu != null)
						submenu.Start();
					else
						Start();
				}
			}
			else
			{
				MenuBase.Action result = base.Update();

				if (result.type == MenuBase.Action.Type.NewMenu)
				{
					submenu = result.newmenu;
					if(result.newmenu != null)
						submenu.Start();
					else
						return Action.Resume; //Resume
				}
				else if (result.type == MenuBase.Action.Type.Quit)
					return Action.Quit;
			}

			// None is returned whenever a submenu is active or the menu is still waiting for a
			// choice.
			return Action.None;
		}

		public override void Draw()
		{
			if (submenu != null)
				submenu.Draw();
			else
				base.Draw();
		}
	}
}

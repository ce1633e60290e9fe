/*
 * Menu that pages through a fixed array of screenshots on the bouncing panel. Left or up and right
 * or down step within the array bounds, and back returns the Action the caller supplied.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gateways
{
	class OtherGamesMenu : MenuBase
	{
		Action back;
		Texture2D[] screens;
		int texid;

		public OtherGamesMenu(Action back)
		{
			Init(new Vector2(1024, 576));

			this.back = back;
			screens = ContentStore.Title.othergames;
		}

		public override Action Update()
		{
			if(Input.ButtonHit(Input.Button.MenuBack, true, true))
			{
				Global.soundman.PlaySound("Menu_Back");
				return back;
			}

			// Each page change re-tilts the panel. At the first or last screenshot the key is
			// ignored and no sound plays.
			if((Input.ButtonHit(Input.Button.MenuUp, true, true) || Input.ButtonHit(Input.Button.MenuLeft, true, true)) && texid > 0)
			{
				Global.soundman.PlaySound("Menu_Change");
				NewAngle();
				texid--;
			}

			if((Input.ButtonHit(Input.Button.MenuDown, true, true) || Input.ButtonHit(Input.Button.MenuRight, true, true)) && texid < screens.Length - 1)
			{
				Global.soundman.PlaySound("Menu_Change");
				NewAngle();
				texid++;
			}

			Input.ButtonHit(Input.Button.MenuSelect, true, true);

			return base.Update();
		}

		public override void Draw()
		{
			base.Draw();

			batch.Begin();

			GameTex tex = new GameTex(screens[texid]);
			DrawTex(tex, Vector2.Zero, Color.White, tex.Centre, 0.77f);
			// An arrow 430 units to either side appears only when another page exists in that
			// direction.
			if(texid > 0)
			{
				tex = ContentStore.Title.arrowleft;
				DrawTex(tex, new Vector2(-430, 0), Color.White, tex.Centre, 1);
			}
			if(texid < screens.Length - 1)
			{
				tex = ContentStore.Title.arrowright;
				DrawTex(tex, new Vector2(430, 0), Color.White, tex.Centre, 1);
			}

			batch.End();
		}
	}
}

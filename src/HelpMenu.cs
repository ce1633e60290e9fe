/*
 * Shows a paged help screen whose page count grows with the major items recorded in the save game.
 * The player steps through pages with the menu keys or by clicking arrows at the screen edges.
 * Update reads input, keeps the page index inside the unlocked range and returns the stored back
 * action when the menu is dismissed. Draw renders the current page plus an arrow for each
 * direction that is still open. OverArrow gives both methods the same hit test, so hover
 * highlighting and clicks agree.
 */
using System;
using Microsoft.Xna.Framework;

namespace Gateways
{
	class HelpMenu : MenuBase
	{
		/// <summary>
		/// Layout size passed to Init. The arrows sit at x = ±WIDTH/2 = ±512, and the page layouts
		/// use fractions of it, such as -WIDTH/16 = -64 and WIDTH/8 = 128.
		/// </summary>
		const float WIDTH = 1024, HEIGHT = 576;
		/// <summary>
		/// Returned from Update when the menu-back button is hit, handing control back to the
		/// caller.
		/// </summary>
		Action back;
		/// <summary>
		/// Zero-based index of the visible page. Update keeps it within 0 to NumPages - 1, and Draw
		/// has a drawing method for each index from 0 through 8.
		/// </summary>
		int page;

		public HelpMenu(Action back)
		{
			Init(new Vector2(WIDTH, HEIGHT));
			this.back = back;
			page = 0;
		}

		/// <summary>
		/// Items are checked from the one that unlocks the most pages down, so only the
		/// highest-ranked collected item counts. Holding Rotate gives 9 pages whatever else is
		/// held, holding only Gateway gives 2, and holding nothing leaves just page 0.
		/// </summary>
		int NumPages { get {
			if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Rotate))
				return 9;
			else if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Time))
				return 8;
			else if	(GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Scaling))
				return 3;
			else if	(GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
				return 2;
			else 
				return 1;
		} }

		public override Action Update()
		{
			// Back is checked first and returns at once, so no page change is applied in the frame
			// the menu closes.
			if (Input.ButtonHit(Input.Button.MenuBack))
			{
				Global.soundman.PlaySound("Menu_Back");
				return back;
			}

			if (Input.ButtonHit(Input.Button.MenuUp) || Input.ButtonHit(Input.Button.MenuLeft))
			{
				// Moving back stops at page 0, and the sound and NewAngle fire only when the page
				// actually changes.
				if (page > 0)
				{
					Global.soundman.PlaySound("Menu_Change");
					NewAngle();
					page--;
				}
			}
			if (Input.ButtonHit(Input.Button.MenuDown) || Input.ButtonHit(Input.Button.MenuRight))
			{
				// Moving forward stops at the last unlocked page. For example, with Scaling as the
				// highest item NumPages is 3, so page never passes 2.
				if (page < NumPages - 1)
				{
					Global.soundman.PlaySound("Menu_Change");
					NewAngle();
					page++;
				}
			}

			// Clicks follow the same bounds as the keys, so a click where an arrow is hidden
			// because its direction is closed does nothing.
			if (Input.MouseButtonClick())
			{
				if (OverArrow(true) && page > 0)
				{
					Global.soundman.PlaySound("Menu_Change");
					NewAngle();
					page--;
				}
				if (OverArrow(false) && page < NumPages - 1)
				{
					Global.soundman.PlaySound("Menu_Change");
					NewAngle();
					page++;
				}
			}

			return base.Update();
		}

		/// <summary>
		/// The hit box is a 112-unit square (±56) centred on the arrow's resting point at x = ±512,
		/// y = 0. It does not follow the bobbing offset Draw applies, which moves the drawn arrow
		/// up to 16 units further out.
		/// </summary>
		bool OverArrow(bool left)
		{
			Vector2 centre;
			float size = 56;

			if (left)
				centre = new Vector2(-WIDTH / 2, 0);
			else
				centre = new Vector2(+WIDTH / 2, 0);

			return MouseOver(centre - new Vector2(size), centre + new Vector2(size));
		}

		public override void Draw()
		{
			// The base class draws first; the page content and arrows then go into one batch
			// between Begin and End.
			base.Draw();

			batch.Begin();

			// At most one branch matches, and a page index above 8 would draw no page content.
			if (page == 0)
				DrawPage0();
			if (page == 1)
				DrawPage1();
			if (page == 2)
				DrawPage2();
			if (page == 3)
				DrawPage3();
			if (page == 4)
				DrawPage4();
			if (page == 5)
				DrawPage5();
			if (page == 6)
				DrawPage6();
			if (page == 7)
				DrawPage7();
			if (page == 8)
				DrawPage8();

			// Bob distance between 0 and 16 that repeats every π/0.1 ≈ 31.4 ticks. At ticker 5 it
			// is 16·|sin 0.5| ≈ 7.7, pushing each arrow that far outward.
			float offset = 16 * Math.Abs((float)Math.Sin(Global.ticker * 0.1f));

			// Each arrow is drawn only under the same condition Update uses to allow that move,
			// and it turns red while the mouse is inside its hit box.
			if (page > 0)
			{
				var tex = ContentStore.Title.arrowleft;
				var col = Color.White;
				if (OverArrow(true)) col = Color.Red;
				DrawTex(tex, new Vector2(-WIDTH / 2 - offset, 0), col, tex.Centre, 1);
			}
			if (page < NumPages - 1)
			{
				var tex = ContentStore.Title.arrowright;
				var col = Color.White;
				if (OverArrow(false)) col = Color.Red;
				DrawTex(tex, new Vector2(+WIDTH / 2 + offset, 0), col, tex.Centre, 1);
			}

			batch.End();
		}

		/// <summary>
		/// Coordinates are relative to the menu centre. Titles sit at y = -240 at 0.7 scale, and
		/// body text is drawn at 0.4 scale.
		/// </summary>
		void DrawPage0()
		{
			string text;

			text = TextMan.GetText("TUT_00_HEADING");
			DrawText(text, new Vector2(0, -240), Color.White, 0.7f, TextMan.DrawFlags.HorCentre);

			text = TextMan.GetText("HELP_PAGE0");
			// The intro is wrapped to 960 units, nearly the full 1024 width. The two captions
			// below are wrapped to 480 so each fits its half of the screen under its picture at x
			// = ±240.
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 960));
			DrawText(text, new Vector2(0, -160), Color.White, 0.4f, TextMan.DrawFlags.HorCentre);

			var tex = ContentStore.Help.page00_00;
			DrawTex(tex, new Vector2(-240, 32), Color.White, tex.Centre, 0.5f);
			
			text = TextMan.GetText("TUT_01");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 480));
			DrawText(text, new Vector2(-240, 136), Color.White, 0.4f, TextMan.DrawFlags.HorCentre);

			tex = ContentStore.Help.page00_01;
			DrawTex(tex, new Vector2(240, 32), Color.White, tex.Centre, 0.5f);
			
			text = TextMan.GetText("TUT_03");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 480));
			DrawText(text, new Vector2(240, 136), Color.White, 0.4f, TextMan.DrawFlags.HorCentre);
			
		}

		/// <summary>
		/// The two rows mirror each other. The upper picture sits left at x = -240 with
		/// left-aligned text starting at x = -48. The lower picture sits right at x = 240 with
		/// right-aligned text ending at x = 48. Each text block is vertically centred on its
		/// picture's y, and DrawPage3 and DrawPage7 repeat this layout.
		/// </summary>
		void DrawPage1()
		{
			string text = TextMan.GetText("HELP_PAGE1");
			DrawText(text, new Vector2(0, -240), Color.White, 0.7f, TextMan.DrawFlags.HorCentre);

			var tex = ContentStore.Help.page01_00;
			DrawTex(tex, new Vector2(-240, -WIDTH / 16), Color.White, tex.Centre, 0.25f);

			text = TextMan.GetText("HELP_PAGE1_00");
			string wrapped = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 512));
			DrawText(wrapped, new Vector2(-48, -WIDTH / 16), Color.White, 0.4f, TextMan.DrawFlags.VerCentre);


			var tex2 = ContentStore.Help.page01_01;
			DrawTex(tex2, new Vector2(240, 160), Color.White, tex2.Centre, 0.25f);
			
			text = TextMan.GetText("HELP_PAGE1_01");
			wrapped = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 512));
			DrawText(wrapped, new Vector2(48, 160), Color.White, 0.4f, TextMan.DrawFlags.VerCentre | TextMan.DrawFlags.HorRight);
		}

		/// <summary>
		/// A single full-scale picture is centred at y = -64, with one full-width caption centred
		/// below it at y = 128.
		/// </summary>
		void DrawPage2()
		{
			string text = TextMan.GetText("HELP_PAGE2");
			DrawText(text, new Vector2(0, -240), Color.White, 0.7f, TextMan.DrawFlags.HorCentre);

			var tex = ContentStore.Help.page02_00;
			DrawTex(tex, new Vector2(0, -WIDTH / 16), Color.White, tex.Centre, 1);

			text = TextMan.GetText("HELP_PAGE2_00");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 960));
			DrawText(text, new Vector2(0, WIDTH / 8), Color.White, 0.4f, TextMan.DrawFlags.Centred);
		}

		void DrawPage3()
		{
			string text = TextMan.GetText("HELP_PAGE3");
			DrawText(text, new Vector2(0, -240), Color.White, 0.7f, TextMan.DrawFlags.HorCentre);

			var tex = ContentStore.Help.page03_00;
			DrawTex(tex, new Vector2(-240, -WIDTH / 16), Color.White, tex.Centre, 0.5f);

			text = TextMan.GetText("HELP_PAGE3_00");
			string wrapped = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 512));
			DrawText(wrapped, new Vector2(-48, -WIDTH / 16), Color.White, 0.4f, TextMan.DrawFlags.VerCentre);


			var tex2 = ContentStore.Help.page03_01;
			DrawTex(tex2, new Vector2(240, 160), Color.White, tex2.Centre, 0.5f);
			
			text = TextMan.GetText("HELP_PAGE3_01");
			wrapped = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 512));
			DrawText(wrapped, new Vector2(48, 160), Color.White, 0.4f, TextMan.DrawFlags.VerCentre | TextMan.DrawFlags.HorRight);
		}

		/// <summary>
		/// This page has no title; its text stacks from y = -152 down to y = 192 around a single
		/// picture at y = 32.
		/// </summary>
		void DrawPage4()
		{
			string text;
			
			text = TextMan.GetText("HELP_PAGE4_00");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 960));
			DrawText(text, new Vector2(0, -152), Color.White, 0.4f, TextMan.DrawFlags.Centred);

			text = TextMan.GetText("HELP_PAGE4_01");
			DrawText(text, new Vector2(0, -4), Color.White, 0.4f, TextMan.DrawFlags.HorCentre | TextMan.DrawFlags.ComputeHeight);

			var tex = ContentStore.Help.page04_00;
			DrawTex(tex, new Vector2(0, 32), Color.White, tex.Centre, 1);

			text = TextMan.GetText("HELP_PAGE4_02");
			DrawText(text, new Vector2(0, 72), Color.White, 0.4f, TextMan.DrawFlags.HorCentre);

			text = TextMan.GetText("HELP_PAGE4_03");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 960));
			DrawText(text, new Vector2(0, 192), Color.White, 0.4f, TextMan.DrawFlags.Centred);
		}

		void DrawPage5()
		{
			string text;

			text = TextMan.GetText("HELP_PAGE5_00");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 960));
			DrawText(text, new Vector2(0, -152), Color.White, 0.4f, TextMan.DrawFlags.Centred);

			// Shifts the middle group down by 80. The two labels land at y = 0 on either side (x =
			// ±128), the picture at y = 80, and the two 320-wide captions at y = 160.
			var off = new Vector2(0, 80);

			text = TextMan.GetText("HELP_PAGE5_01");
			DrawText(text, off + new Vector2(-WIDTH / 8, -80), Color.White, 0.4f, TextMan.DrawFlags.HorCentre | TextMan.DrawFlags.ComputeHeight);
			text = TextMan.GetText("HELP_PAGE5_02");
			DrawText(text, off + new Vector2(+WIDTH / 8, -80), Color.White, 0.4f, TextMan.DrawFlags.HorCentre | TextMan.DrawFlags.ComputeHeight);

			var tex = ContentStore.Help.page05_00;
			DrawTex(tex, off, Color.White, tex.Centre, 1);

			text = TextMan.GetText("HELP_PAGE5_03");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 320));
			DrawText(text, off + new Vector2(-192, 80), Color.White, 0.4f, TextMan.DrawFlags.HorCentre);
			
			text = TextMan.GetText("HELP_PAGE5_04");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 320));
			DrawText(text, off + new Vector2(160, 80), Color.White, 0.4f, TextMan.DrawFlags.HorCentre);
		}

		/// <summary>
		/// Two quarter-scale pictures sit side by side at x = ±224, with full-width text centred
		/// above and below them.
		/// </summary>
		void DrawPage6()
		{
			string text;

			text = TextMan.GetText("HELP_PAGE6_00");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 960));
			DrawText(text, new Vector2(0, -192), Color.White, 0.4f, TextMan.DrawFlags.Centred);


			var tex = ContentStore.Help.page06_00;
			DrawTex(tex, new Vector2(-224, -8), Color.White, tex.Centre, 0.25f);

			var tex2 = ContentStore.Help.page06_01;
			DrawTex(tex2, new Vector2(224, -8), Color.White, tex2.Centre, 0.25f);


			text = TextMan.GetText("HELP_PAGE6_01");
			text = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 960));
			DrawText(text, new Vector2(0, 192), Color.White, 0.4f, TextMan.DrawFlags.Centred);
		}

		void DrawPage7()
		{
			string text;

			var tex = ContentStore.Help.page07_00;
			DrawTex(tex, new Vector2(-240, -128), Color.White, tex.Centre, 0.25f);

			text = TextMan.GetText("HELP_PAGE7_00");
			string wrapped = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 512));
			DrawText(wrapped, new Vector2(-48, -128), Color.White, 0.4f, TextMan.DrawFlags.VerCentre);

			var tex2 = ContentStore.Help.page07_01;
			DrawTex(tex2, new Vector2(240, 128), Color.White, tex2.Centre, 0.25f);
			
			text = TextMan.GetText("HELP_PAGE7_01");
			wrapped = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 512));
			DrawText(wrapped, new Vector2(48, 128), Color.White, 0.4f, TextMan.DrawFlags.VerCentre | TextMan.DrawFlags.HorRight);
		}

		/// <summary>
		/// The centred caption is wrapped to 320 so it fits between the two full-scale pictures at
		/// x = ±320.
		/// </summary>
		void DrawPage8()
		{
			string text;
			string wrapped;

			text = TextMan.GetText("HELP_PAGE8");
			DrawText(text, new Vector2(0, -240), Color.White, 0.7f, TextMan.DrawFlags.HorCentre);

			var tex = ContentStore.Help.page08_00;
			DrawTex(tex, new Vector2(-320, 32), Color.White, tex.Centre, 1);

			var tex2 = ContentStore.Help.page08_01;
			DrawTex(tex2, new Vector2(320, 32), Color.White, tex2.Centre, 1);

			text = TextMan.GetText("HELP_PAGE8_00");
			wrapped = TextMan.JoinLines(TextMan.LineBreak(Global.chalkfont, text, 0.4f, 320));
			DrawText(wrapped, new Vector2(0, 32), Color.White, 0.4f, TextMan.DrawFlags.Centred);
		}
	}
}

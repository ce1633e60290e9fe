/*
 * Runs the save-slot screen: three bouncing blackboard cards, each showing one save's progress.
 * GameProgress.SaveId is the shared selected index; buttons, mouse hover and the delete flow all
 * change it or act on it. Update returns true once the player confirms a slot. While the delete
 * dialog is open, it takes all input until it returns an action. ItemMenuBase builds the dialog as
 * a vertical option list sized to its text and returns the chosen Action.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Gateways
{
	internal class LoadMenu
	{
		private SpriteBatch batch;

		private AreYouSure areyousure;
		private SaveItem[] saveitems = new SaveItem[3];

		public LoadMenu()
		{
			// Slot 0 sits 320 scaled pixels left of screen centre, slot 1 at centre, and slot 2
			// the same distance right.
			for (int i = 0; i < saveitems.Length; i++)
			{
				Vector2 centre;
				if (i == 1)
					centre = Global.centreScreen;
				else if (i == 0)
					centre = Global.centreScreen - new Vector2(320f * Global.ScreenScaleF, 0f);
				else
					centre = Global.centreScreen + new Vector2(320f * Global.ScreenScaleF, 0f);

				saveitems[i] = new SaveItem(centre, GameProgress.GetSaveGame(i));
			}

			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
		}

		public bool Update()
		{
			// While the dialog is open, Update always returns false, so no slot can be chosen
			// behind it.
			if (areyousure != null)
			{		
				// If the "are you sure?" menu is enabled then skip the regular update and just do that
				MenuBase.Action action = areyousure.Update();
				if (action.type != MenuBase.Action.Type.None)
				{
					if (action.type == MenuBase.Action.Type.Yes)
					{
						// Deletes the selected slot and saves. The card then gets
						// GameProgress.SaveGame, so it draws from the replacement data rather than
						// the deleted game.
						GameProgress.DeleteSave(GameProgress.SaveId);
						GameProgress.Save();

						saveitems[GameProgress.SaveId].Game = GameProgress.SaveGame;
					}
					
					// Any action other than None closes the dialog, whether or not anything was
					// deleted.
					areyousure = null;
				}

				return false;
			}
			
			// The bounds checks keep SaveId within 0 to 2, the indices of saveitems.
			if (GameProgress.SaveId > 0 && Input.ButtonHit(Input.Button.MenuLeft))
			{
				GameProgress.SaveId--;

				saveitems[GameProgress.SaveId].NewAngle();
				Global.soundman.PlaySound("Menu_Change");
			}
			if (GameProgress.SaveId < 2 && Input.ButtonHit(Input.Button.MenuRight))
			{
				GameProgress.SaveId++;
				
				saveitems[GameProgress.SaveId].NewAngle();
				Global.soundman.PlaySound("Menu_Change");
			}

			// Deleting is only possible for a save that isn't new. This matches the delete prompt,
			// which Draw shows only in the same case.
			if (!GameProgress.SaveGame.NewSave && Input.ButtonHit(Input.Button.MenuDelete))
			{
				areyousure = new AreYouSure();
				Global.soundman.PlaySound("Menu_Select");
			}

			for (int i = 0; i < saveitems.Length; i++)
			{
				// MouseOver requires the mouse to have moved, so a still cursor resting on a card
				// doesn't undo a keyboard choice.
				if (i != GameProgress.SaveId && saveitems[i].MouseOver)
				{
					GameProgress.SaveId = i;
					saveitems[GameProgress.SaveId].NewAngle();
				}

				saveitems[i].Update(i == GameProgress.SaveId);
			}

			// A click counts only when it lands on the selected card, which hovering has just made
			// the card under the cursor.
			if (Input.ButtonHit(Input.Button.MenuSelect) || (Input.MouseButtonClick() && saveitems[GameProgress.SaveId].MouseOver))
			{
				Global.soundman.PlaySound("Menu_Select");
				return true;
			}

			return false;
		}

		public void Draw()
		{
			batch.Begin();

			for (int i = 0; i < saveitems.Length; i++)
				saveitems[i].Draw(batch, i);

			Vector2 drawpos = new Vector2(Global.screenWidth / 2, Global.screenHeight - 160f * Global.ScreenScaleF);
			// The text is drawn black, offset by (2,2), as a shadow, then white on top.
			TextMan.DrawText(Global.gamefont, batch, "Select save file", drawpos + new Vector2(2, 2), Color.Black, 0f, 0.6f * Global.ScreenScaleF, TextMan.DrawFlags.HorCentre);
			TextMan.DrawText(Global.gamefont, batch, "Select save file", drawpos, Color.White, 0f, 0.6f * Global.ScreenScaleF, TextMan.DrawFlags.HorCentre);

			if (!GameProgress.SaveGame.NewSave)
			{
				drawpos.Y += 56f * Global.ScreenScaleF;

				TextMan.DrawText(Global.gamefont, batch, "Press {(} to delete", drawpos + new Vector2(2, 2), Color.Black, 0f, 0.4f * Global.ScreenScaleF, TextMan.DrawFlags.HorCentre);
				TextMan.DrawText(Global.gamefont, batch, "Press {(} to delete", drawpos, Color.White, 0f, 0.4f * Global.ScreenScaleF, TextMan.DrawFlags.HorCentre);
			}

			batch.End();

			// The dialog is drawn after batch.End because ItemMenuBase.Draw begins its own batch.
			// It is drawn last so it appears above the cards.
			if (areyousure != null)
				areyousure.Draw();
		}

		private class AreYouSure : ItemMenuBase
		{
			public AreYouSure()
			{
				// Preload the text
				TextMan.GetText("DELETE_SAVE");
				TextMan.GetText("ARE_YOU_SURE");

				string[] opttext = { "YES", "NO" };

				MenuBase.Action[] options = new MenuBase.Action[2];
				options[0] = new MenuBase.Action(MenuBase.Action.Type.Yes);
				options[1] = new MenuBase.Action(MenuBase.Action.Type.No);

				// Option order matters: index 0 pairs "YES" with Type.Yes and index 1 pairs "NO"
				// with Type.No.
				Init("DELETE_SAVE", "ARE_YOU_SURE", opttext, options);
			}
		}

		private class SaveItem
		{
			private BackingBox backing;
			private GameProgress game;

			/// <summary>
			/// The card's draw scale. It starts at 0, so cards grow in on the first frames.
			/// bouncevec is its velocity.
			/// </summary>
			private float bounce;
			private float bouncevec;

			public GameProgress Game { set { game = value; } }

			public SaveItem(Vector2 centre, GameProgress game)
			{
				Vector2 size = new Vector2(268, 384);

				backing = BackingBox.FitToPixels(ContentStore.Title.blackboardborder, size);
				backing.BackTex = ContentStore.Title.blackboard;
				backing.Centre = centre;

				this.game = game;
			}

			public void NewAngle()
			{
				backing.NewAngle();
			}

			public bool MouseOver { get { return Input.MouseMoved && backing.MouseOver; } }

			public void Update(bool selected)
			{
				backing.Update();
				// The scale is set before this frame's spring step, so the drawn scale lags the
				// spring by one update.
				backing.Scale = new Vector2(bounce, bounce);

				float target = selected ? 1f : 0.6f;

				bounce += bouncevec;
				// Damped spring towards 1 for the selected card and 0.6 for the others. From
				// bounce 0 with target 1, velocity becomes 0.1 × 0.8 = 0.08, then bounce 0.08 next
				// frame. The 0.8 damping makes it settle with a small overshoot.
				bouncevec += (target - bounce) / 10f;
				bouncevec *= 0.8f;
			}

			public void Draw(SpriteBatch batch, int saveid)
			{
				float textscale = 0.35f;

				backing.Draw(batch);

				string text = TextMan.GetText("SAVE") + " " + (saveid + 1);
				backing.DrawText(batch, text, new Vector2(0, -160), Color.White, 0.7f, TextMan.DrawFlags.HorCentre);

				if (game.NewSave)
				{
					text = TextMan.GetText("NEWGAME");
					backing.DrawText(batch, text, new Vector2(0, -20), Color.White, 0.7f, TextMan.DrawFlags.HorCentre);
				}
				else
				{
					// ToString("00") pads to two digits, so 7 shows as "07".
					text = TextMan.GetText("COMPLETE") + "  " + game.PercentComplete.ToString("00");
					Vector2 textpos = new Vector2(-128, -96);
					backing.DrawText(batch, text, textpos, Color.White, textscale, TextMan.DrawFlags.None);

					// Measures the text at the same scale so the three offset glyphs below can be
					// placed just after the number.
					Vector2 width = Global.chalkfont.MeasureString(text) * textscale;
					textpos.X += width.X;

					backing.DrawText(batch, "o", textpos + new Vector2(4, -4), Color.White, textscale, TextMan.DrawFlags.None);
					backing.DrawText(batch, "/", textpos + new Vector2(10, 2), Color.White, textscale, TextMan.DrawFlags.None);
					backing.DrawText(batch, "o", textpos + new Vector2(16, 8), Color.White, textscale, TextMan.DrawFlags.None);
					
					text = TextMan.GetText("ORBS") + "  " + game.OrbCount;
					backing.DrawText(batch, text, new Vector2(-128, -64), Color.White, textscale, TextMan.DrawFlags.None);

					text = "Orbs found  " + game.TotalOrbsFound + "/" + GameProgress.POWER_ORBS;
					backing.DrawText(batch, text, new Vector2(-128, -32), Color.White, textscale, TextMan.DrawFlags.None);

					GameTex tex = ContentStore.HUD.hearts[0];
					// Icons are laid out in a grid from x = -128 in 32-pixel steps. NextItem wraps
					// when x reaches 128, so each row holds 8 icons (x = -128 to 96).
					Vector2 itempos = new Vector2(-MAX_X, 8);

					// Draw heart containers
					for (int i = game.MaxHearts; i > 0; i--)
					{
						backing.DrawTex(batch, tex, itempos, Color.White, Vector2.Zero, 0.5f);
						NextItem(ref itempos);
					}

					NextRow(ref itempos);

					// Draw gateways abilities
					for (GameProgress.MajorItem m = GameProgress.MajorItem.Gateway; game.HasCollected(m); m++)
					{
						switch (m)
						{
							case GameProgress.MajorItem.Gateway:
								tex = ContentStore.Objects.powerups[0][0];
								break;
							case GameProgress.MajorItem.Torch:
								tex = ContentStore.Objects.powerups[10][0];
								break;
							case GameProgress.MajorItem.Scaling:
								tex = ContentStore.Objects.powerups[1][0];
								break;
							case GameProgress.MajorItem.Mirror:
								tex = ContentStore.Objects.powerups[2][0];
								break;
							case GameProgress.MajorItem.Time:
								tex = ContentStore.Objects.powerups[3][0];
								break;
							case GameProgress.MajorItem.Rotate:
								tex = ContentStore.Objects.powerups[4][0];
								break;
							case GameProgress.MajorItem.TimeSuit:
								tex = ContentStore.Objects.powerups[5][0];
								break;
						}

						backing.DrawTex(batch, tex, itempos, Color.White, Vector2.Zero, 0.5f);
						NextItem(ref itempos);
					}

					// Now do any special items (the MG)
					if (game.MultiGun)
					{
						tex = ContentStore.Objects.powerups[11][0];
						backing.DrawTex(batch, tex, itempos, Color.White, Vector2.Zero, 0.5f);
						NextItem(ref itempos);
					}

					// The time extends start a new row, and the echoes continue on the same row.
					NextRow(ref itempos);
					tex = ContentStore.Objects.powerups[9][0];

					// Draw time extends
					for (int i = game.TimeExtendsFound; i > 0; i--)
					{
						backing.DrawTex(batch, tex, itempos, Color.White, Vector2.Zero, 0.5f);
						NextItem(ref itempos);
					}

					tex = ContentStore.Objects.powerups[8][0];

					// Draw echoes
					for (int i = game.EchoesFound; i > 0; i--)
					{
						backing.DrawTex(batch, tex, itempos, Color.White, Vector2.Zero, 0.5f);
						NextItem(ref itempos);
					}
				}
			}

			const int SIZE = 32;
			const int MAX_X = 128;

			private void NextItem(ref Vector2 itempos)
			{
				itempos.X += SIZE;

				if (itempos.X >= MAX_X)
					NextRow(ref itempos);
			}

			private void NextRow(ref Vector2 itempos)
			{
				// Already at the start of a row, NextRow does nothing. This avoids a blank row
				// after a wrap or after an empty group.
				if (itempos.X == -MAX_X)
					return;

				itempos.Y += SIZE;
				itempos.X = -MAX_X;
			}
		}
	}

	internal class ItemMenuBase : MenuBase
	{
		private const float HEADING_SCALE = 0.8f;
		private const float SUBHEADING_SCALE = 0.5f;
		private const float SCALE = 0.8f;
		private const float PADDING = 32f;

		private string heading;
		private string subheading;
		private string[] opttext;
		private Action[] options;
		private Action back;

		private float yspacing;

		private int selected;
		protected int Selected { get { return selected; } }

		public ItemMenuBase()
		{
			// Height of one option line at the option scale. Layout and mouse hit-testing both use
			// it.
			yspacing = SCALE * Global.chalkfont.LineSpacing;
		}

		protected Action Back { set { back = value; } }

		protected void Init(string heading, string subheading, string[] opttext, Action[] options)
		{
			float width = 0f;
			// The box width is the widest of the heading, subheading and options at their measured
			// scales, plus PADDING on each side. The height is one line per option plus padding,
			// with fixed extra space when there is a heading or subheading.
			float height = opttext.Length * yspacing;

			if (heading != null)
			{
				this.heading = TextMan.GetText(heading);
				Vector2 size = SCALE * Global.chalkfont.MeasureString(this.heading);
				if (size.X > width)
					width = size.X;
			}

			if (subheading != null)
			{
				this.subheading = TextMan.GetText(subheading);
				Vector2 size = SUBHEADING_SCALE * Global.chalkfont.MeasureString(this.subheading);
				if (size.X > width)
					width = size.X;
			}

			this.options = options;
			this.opttext = new string[opttext.Length];
			for (int i = 0; i < opttext.Length; i++)
			{
				this.opttext[i] = TextMan.GetText(opttext[i]);
				Vector2 size = SCALE * Global.chalkfont.MeasureString(this.opttext[i]);

				if (size.X > width)
					width = size.X;
			}

			width += 2 * PADDING;
			height += 2 * PADDING;

			if (heading != null)
				height += 2 * 32;

			if (subheading != null)
				height += 1.5f * 32f;

			Vector2 backsize = new Vector2(width, height);
			Init(backsize);
		}

		public override Action Update()
		{

			// Keyboard input is handled first. Select and back return at once, so mouse handling
			// is skipped on those frames.
			if (Input.ButtonHit(Input.Button.MenuUp) && selected > 0)
			{
				selected--;
				NewAngle();

				Global.soundman.PlaySound("Menu_Change");
			}

			if (Input.ButtonHit(Input.Button.MenuDown) && selected < opttext.Length - 1)
			{
				selected++;
				NewAngle();

				Global.soundman.PlaySound("Menu_Change");
			}

			if (Input.ButtonHit(Input.Button.MenuSelect))
			{
				Global.soundman.PlaySound("Menu_Select");
				return options[selected];
			}

			if (Input.ButtonHit(Input.Button.MenuBack))
			{
				Global.soundman.PlaySound("Menu_Back");
				return back;
			}

			for (int i = 0; i < opttext.Length; i++)
			{
				// Hover changes the selection only when the mouse moved, so keyboard choices hold
				// while the cursor is still.
				if (i != selected && Input.MouseMoved && MouseOverItem(i))
				{
					selected = i;
					NewAngle();
				}
			}

			if (Input.MouseButtonClick() && MouseOverItem(selected))
			{
				Global.soundman.PlaySound("Menu_Select");
				return options[selected];
			}

			// With no input acted on, the result comes from MenuBase.Update.
			return base.Update();
		}

		public override void Draw()
		{
			base.Draw();

			batch.Begin();

			if (heading != null)
				DrawText(heading, new Vector2(0f, -4f * 32f), Color.White, SCALE, TextMan.DrawFlags.HorCentre);

			if (subheading != null)
				DrawText(subheading, new Vector2(0f, -2f * 32f), Color.White, SUBHEADING_SCALE, TextMan.DrawFlags.HorCentre);

			for (int i = 0; i < opttext.Length; i++)
			{
				Color col = Color.White;
				if (selected == i)
					col = Color.Yellow;

				DrawText(opttext[i], GetItemPos(i), col, SCALE, TextMan.DrawFlags.HorCentre);
			}

			batch.End();
		}

		private bool MouseOverItem(int i)
		{
			Vector2 pos = GetItemPos(i);
			// An option's hit band runs vertically from its y position to one line spacing below
			// it.
			return MouseOver(pos.Y, pos.Y + yspacing);
		}

		private Vector2 GetItemPos(int i)
		{
			// Options are centred vertically about the box centre. With two options and line
			// spacing s, they sit at y = -s and y = 0. A heading shifts them down by PADDING, and
			// a subheading by a further PADDING - 8.
			Vector2 pos = new Vector2(0f, -yspacing * opttext.Length / 2f);

			if (heading != null)
				pos.Y += PADDING;

			if (subheading != null)
				pos.Y += PADDING - 8f;

			return pos + new Vector2(0f, i * yspacing);
		}
	}
}

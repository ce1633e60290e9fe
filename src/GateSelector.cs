/*
 * Tracks which of the four gateway guns is selected, handles the input that switches or cancels
 * them, and draws the selector icons. Update reads the cancel and selection buttons each frame and
 * skips any type the save has not collected. It refuses to switch away from the time gun while
 * either of its gates is set, and, without multi-gun, from a gun whose gate cannot be cancelled.
 * Setting Selected closes the old gun when multi-gun is off and moves the highlight; each Icon
 * animates its own size toward a selected or deselected scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	static class GateSelector
	{
		public enum Type { Normal, Scaling, TimeTravel, Rotating }

		/// <summary>
		/// Must equal the number of Type members, since a Type value is used as both the icon index
		/// and the Gateway.list index.
		/// </summary>
		const int COUNT = 4;

		const float ICON_PAD = 8.0f;


		static Icon[] icons;
		static int selected;


		static GateSelector()
		{
			icons = new Icon[COUNT];
			for (int i = 0; i < COUNT; i++)
			{
				icons[i] = new Icon(ContentStore.HUD.gateicons[i]);
			}

			// make normal gateway initially selected
			selected = 0;
			icons[selected].Selected = true;
		}

		public static int Selected
		{
			get { return selected; }
			set
			{
				// Assigning the current value does nothing, so no sound plays.
				if (selected != value)
				{
					if (!GameProgress.SaveGame.MultiGun)
					{
						if (Gateway.list[selected].GatePlaced)
						{
							Global.soundman.PlaySound("Gateway_Close");
						}
						// Without multi-gun only one gun may hold gates, so the old one is
						// cancelled before switching; this setter does not call CanCancelGate
						// itself, and Update checks it before assigning.
						CancelGateway(selected);
					}

					icons[selected].Selected = false;
					selected = value;
					Global.soundman.PlaySound("Gateway_ChangeGun");
					icons[selected].Selected = true;
				}
			}
		}

		public static void Update()
		{
			if (!GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
			{
				return;
			}
			for (int i = 0; i < COUNT; i++)
			{
				icons[i].Update();
			}

			if (Input.ButtonHit(Input.Button.CancelGateways, true, true))
			{
				if (Gateway.list[Selected].GatePlaced)
				{
					if (CanCancelGate(Selected))
					{
						Global.soundman.PlaySound("Gateway_Close");
						CancelGateway(Selected);
					}
					else
					{
						Global.soundman.PlaySound("Gateway_GunUnableChange");
					}
				}
			}

			// Null means no request this frame; later button checks overwrite earlier ones, so the
			// last matching button wins.
			int? selection = null;
			if (Input.ButtonHit(Input.Button.GateSelectPrev, true, true))
			{
				selection = selected;
				// Steps backwards and wraps, so from 0 it goes to 4 and then 3, skipping
				// uncollected types; the loop ends because Update has already returned unless
				// Gateway is collected, which keeps Normal active.
				do
				{
					if (selection == 0)
					{
						selection = COUNT;
					}
					selection--;
				} while (!IconActive((Type)selection));
			}
			if (Input.ButtonHit(Input.Button.GateSelectNext, true, true))
			{
				selection = selected;
				do
				{
					selection++;
					if (selection == COUNT)
					{
						selection = 0;
					}
				} while (!IconActive((Type)selection));
			}

			// normal
			if (Input.ButtonHit(Input.Button.GateSelectNormal, true, true))
			{
				if (IconActive(Type.Normal))
				{
					selection = (int)Type.Normal;
				}
			}

			// scaling
			if (Input.ButtonHit(Input.Button.GateSelectScale, true, true))
			{
				if (IconActive(Type.Scaling))
				{
					selection = (int)Type.Scaling;
				}
			}

			// time travel
			if (Input.ButtonHit(Input.Button.GateSelectTime, true, true))
			{
				if (IconActive(Type.TimeTravel))
				{
					selection = (int)Type.TimeTravel;
				}
			}

			// rotating
			if (Input.ButtonHit(Input.Button.GateSelectRotate, true, true))
			{
				if (IconActive(Type.Rotating))
				{
					selection = (int)Type.Rotating;
				}
			}

			if (selection != null && selection != selected)
			{
				// can't swap away from the time gate if one of the time gates is in use
				if (selected == (int)Type.TimeTravel)
				{
					// This check applies even with multi-gun.
					if (Gateway.list[selected].gates[0] != null || Gateway.list[selected].gates[1] != null)
					{
						Global.soundman.PlaySound("Gateway_GunUnableChange");
						return;
					}
				}
				// can't swap if multi-gun isn't active and the existing gateway can't be removed
				if (!GameProgress.SaveGame.MultiGun)
				{
					if (!CanCancelGate(selected))
					{
						Global.soundman.PlaySound("Gateway_GunUnableChange");
						return;
					}
				}
				Selected = (int)selection;
			}
		}

		/// <summary>
		/// Only the scaling and rotating guns depend on the player's state; every other id returns
		/// true.
		/// </summary>
		public static bool CanCancelGate(int gatewayid)
		{
			// if the active gateway affects the player, we need to check that the player can use the normal version
			if (gatewayid == (int)Type.Scaling)
			{
				if (!Objects.player.CanReturnToNormalSize())
				{
					return false;
				}
			}
			if (gatewayid == (int)Type.Rotating)
			{
				if (!Objects.player.CanReturnToNormalOrientation())
				{
					return false;
				}
			}
			return true;
		}

		public static void CancelAllGates(bool force)
		{
			// Force clears both gates of every gateway directly, bypassing the player checks and
			// the time gun's paradox handling.
			for (int i = 0; i < COUNT; i++)
			{
				if (force)
				{
					Gateway.list[i].SetGate(null, 0);
					Gateway.list[i].SetGate(null, 1);
				}
				else if (CanCancelGate(i))
				{
					CancelGateway(i);
				}
			}
		}

		public static void CancelGateway(int gatewayid)
		{
			if (gatewayid == (int)Type.TimeTravel)
			{
				// we need to check for active bombs from the older gateway
				if (Gateway.list[gatewayid].gates[1] == null)
				{
					Gateway.list[gatewayid].SetGate(null, 0);
				}
				else
				{
					// remove all events from future after this point
					Objects.CancelFutureEvents();
					Effect_Paradox.Start();
				}
			}
			else
			{
				Gateway.list[gatewayid].SetGate(null, 0);
				Gateway.list[gatewayid].SetGate(null, 1);
			}
		}

		public static void Render(SpriteBatch batch)
		{
			float width = 0.0f;

			// The bar is shown only once the Scaling item is collected.
			if (!GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Scaling))
			{
				return;
			}

			// calculate total width of all active icons
			for (int i = 0; i < COUNT; i++)
			{
				if (IconActive((Type)i))
				{
					width += icons[i].Width;
				}
			}
			// add padding
			width += ICON_PAD * 3;

			// draw icons
			Vector2 pos = Global.centreScreen;
			pos.X -= Global.ScreenScaleF * width / 2f;
			pos.Y = Global.screenHeight * 0.85f;
			for (int i = 0; i < COUNT; i++)
			{
				if (IconActive((Type)i))
				{
					// Advances half an icon to reach its centre, draws it there, then advances the
					// other half plus a pad.
					pos.X += icons[i].Width * Global.ScreenScaleF / 2f;
					icons[i].Render(batch, pos);
					pos.X += icons[i].Width * Global.ScreenScaleF / 2f;
					pos.X += ICON_PAD * Global.ScreenScaleF;
				}
			}
		}

		static bool IconActive(Type type)
		{
			if (type == Type.Normal)
			{
				return GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway);
			}
			if (type == Type.Scaling)
			{
				return GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Scaling);
			}
			if (type == Type.TimeTravel)
			{
				return GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Time);
			}
			else if(type == Type.Rotating)
			{
				return GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Rotate);
			}
			return false;
		}


		class Icon
		{
			const float DESEL_SIZE = 0.5f;
			const float SELECT_SIZE = 1.3f;


			GameTex tex;
			bool selected;
			float size = DESEL_SIZE;
			float sizevec = 1.0f;


			public Icon(GameTex tex)
			{
				this.tex = tex;
			}

			public bool Selected
			{
				get { return selected; }
				set { selected = value; }
			}

			public float Width
			{
				// Every icon measures its width from the first icon texture, scaled by its current
				// animated size.
				get { return ContentStore.HUD.gateicons[0].Width * size; }
			}

			public void Update()
			{
				float aim;
				if (selected)
				{
					aim = SELECT_SIZE;
				}
				else
				{
					aim = DESEL_SIZE;
				}

				// Damped spring: from size 0.5 aiming at 1.3, sizevec becomes 1 + 1.6 * 0.1 =
				// 1.16, is damped to 1.12, and size becomes 0.56.
				sizevec *= (aim / size - 1.0f) * 0.1f + 1.0f;
				sizevec = (sizevec - 1.0f) * 0.75f + 1.0f;
				size *= sizevec;
			}

			public void Render(SpriteBatch batch, Vector2 pos)
			{
				tex.Draw(batch, pos, Color.White, 0.0f, tex.Centre, size * Global.ScreenScaleF);
			}
		}
	}
}

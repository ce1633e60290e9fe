/*
 * Runs the full-screen map view. Init takes over a mapping and places arrows for the player and
 * the next objective. Update is called per frame to scroll, zoom and animate, and returns true
 * when done. Draw renders the map layers, fog, arrows and a sliding key panel. All state is static
 * and shared, so Init must run before the others each time the map opens. Pressing the map button
 * sets quit, after which Update recentres on the player and zooms back before reporting
 * completion.
 */
namespace Gateways {
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;


	static class MapScreen {
		const int KEY_OFF_XPOS = -400;
		const int KEY_ON_XPOS = 100;
		const int KEY_ON_YPOS = 100;

		const int ZOOM_SPEED = (1 << 16) * 7 / 8;
		const int MIN_SCALE = 4608;
		const int MAX_SCALE = 16384;

		static SpriteBatch batch;
		static Map.Mapping mapping;
		static Vector playerpos;
		static int playerscale;
		static bool quit;
		static int mapscale = 8192;
		static Vector2 keypos;
		static int keyondelay;
		static bool centreonplayer;
		static MapArrow playerarrow;
		static List<MapArrow> objectivearrows;
		static int zoomsounddelay;
		static bool blockmousescroll;	// Ugly workaround for mouse keyboard+pad problems

		static readonly int[] objectiveids = {
			193, 32, 451, 465, 466, 444, 446, 472, 197, 471,
			475, 283, 450, 534, 656, 211, 473, 664, 665, 666,
			196, 360, 692, 718, 736, 822, 363, 208, 861, 894,
			185, 182, 1396, 1397, 1399, 879, 991, 1015, 1023, 1364,
		};


		public static Map.Mapping Mapping {
			get { return mapping; }
		}


		static MapScreen() {
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
			playerarrow = new MapArrow("youarehere");
		}


		public static void Init(Map.Mapping mapping) {
			MapScreen.mapping = mapping;
			playerpos = mapping.centre;
			// playerscale is the scale Update zooms back to on quitting, taken from the mapping as
			// it was when the map opened.
			playerscale = Global.LongMultiply(mapping.Scale, Global.ScreenScale);
			keypos = new Vector2(KEY_OFF_XPOS, KEY_ON_YPOS);
			keyondelay = 40;
			centreonplayer = false;
			quit = false;
			playerarrow.Pos = playerpos;
			objectivearrows = new List<MapArrow>();

			// If the mouse already sits in the scroll region when the map opens, mouse scrolling
			// stays off until the mouse returns to the dead zone, so the view does not drift at
			// once.
			if (GetMouseScrollVector() != Vector2.Zero) {
				blockmousescroll = true;
			}

			FindNextObjective();
		}

		static void FindNextObjective() {
			// Look for next objective on the map, and add arrows to it (or to a series of objects)

			// Find last objective couple of objectives that are done or doesn't exist
			int i;
			// Scans from the end and stops at the last id whose object is missing or is a
			// completed help point. Every id after it therefore exists and is unfinished, so the
			// object fetched below is not null. If nothing stops the loop, i ends at -1 and the
			// first id becomes the target.
			for (i = objectiveids.Length - 1; i >= 0; i--) {
				GameObject obj = Objects.GetId(objectiveids[i]);
				HelpPoint point = obj as HelpPoint;
				if (obj == null || point != null && point.Completed) {
					break;
				}
			}
			// The target is the objective after the last finished one; after the final one there is
			// none.
			if (i + 1 == objectiveids.Length) {
				return;
			}
			// For example, if index 37 (id 1015) is the last finished one, the target is index 38,
			// id 1023.
			GameObject item = Objects.GetId(objectiveids[i + 1]);

			// If getting a powerup, look for the ones we have not got
			HelpPoint helppoint = item as HelpPoint;
			// A help point whose requirements the save game does not yet meet gets arrows on every
			// reachable power-up of each missing kind instead. It gets its own arrow only when
			// none were added.
			if (helppoint != null) {
				if (GameProgress.SaveGame.JumpBoosts < helppoint.jumpboosts) {
					AddObjectives(PowerUp.PowerUpType.JumpBoost);
				}
				if (GameProgress.SaveGame.EchoesFound < helppoint.echoes) {
					AddObjectives(PowerUp.PowerUpType.ExtraEcho);
				}
				if (GameProgress.SaveGame.TimeExtendsFound < helppoint.timeextends) {
					AddObjectives(PowerUp.PowerUpType.ExtraTime);
				}
				if (objectivearrows.Count > 0) {
					return;
				}
			}

			MapArrow newarrow = new MapArrow("nextobjective");
			newarrow.Pos = item.Centre;
			objectivearrows.Add(newarrow);
		}

		static void AddObjectives(PowerUp.PowerUpType type) {
			List<PowerUp> powerups = Objects.GetAllPowerups();
			for (int i = 0; i < powerups.Count; i++) {
				if (powerups[i].poweruptype == type && powerups[i].CanReach) {
					MapArrow newarrow = new MapArrow("nextobjective");
					newarrow.Pos = powerups[i].Centre;
					objectivearrows.Add(newarrow);
				}
			}
		}


		// Returns true if finished
		public static bool Update() {
			if (quit) {
				// 1 << 20 is 1024 squared, so zooming back starts once the centre is within 1024
				// units of the player. Update finishes when playerscale falls below 1.5 times the
				// current scale.
				if ((mapping.centre - playerpos).DistSquared() < (1 << 20)) {
					mapping.TendScaleTowards(playerscale);
					if (Global.LongDivide(playerscale, mapping.Scale) < (1 << 16) * 150 / 100) {
						return true;
					}
				}
				keypos.X += (KEY_OFF_XPOS - keypos.X) / 8;
			} else {
				playerarrow.Update();
				for (int i=0; i<objectivearrows.Count; i++) {
					objectivearrows[i].Update();
				}

				mapping.TendScaleTowards(mapscale);

				Vector2 scrollbuttons = Input.Thumbstick(true);
				Vector2 mousescroll = GetMouseScrollVector();
				if (mousescroll == Vector2.Zero) {
					// If mouse scroll vector goes to zero, allow scrolling again (so you don't get stuck)
					blockmousescroll = false;
				} else if (blockmousescroll) {
					// Otherwise if blocking, block
					mousescroll = Vector2.Zero;
				}
				scrollbuttons += mousescroll;
				// Direction buttons replace the stick and mouse value on their axis with a full ±1
				// rather than adding to it.
				if (Input.ButtonHit(Input.Button.MapLeft, true, false)) {
					scrollbuttons.X = -1;
				}
				if (Input.ButtonHit(Input.Button.MapRight, true, false)) {
					scrollbuttons.X = +1;
				}
				if (Input.ButtonHit(Input.Button.MapUp, true, false)) {
					scrollbuttons.Y = +1;
				}
				if (Input.ButtonHit(Input.Button.MapDown, true, false)) {
					scrollbuttons.Y = -1;
				}
				if (scrollbuttons.LengthSquared() != 0) {
					centreonplayer = false;
				}
				Vector2 movedist;
				// Rotates the screen-space scroll by the map angle so the view moves the way shown
				// on screen. The step of 32768 times the input is divided by the scale, so larger
				// scales move fewer map units per update.
				movedist.X = (float)(scrollbuttons.X * Math.Cos(mapping.Angle) - scrollbuttons.Y * Math.Sin(mapping.Angle));
				movedist.Y = (float)(scrollbuttons.Y * Math.Cos(mapping.Angle) + scrollbuttons.X * Math.Sin(mapping.Angle));
				mapping.centre.x += Global.LongDivide((int)(32768 * movedist.X), mapping.Scale);
				mapping.centre.y -= Global.LongDivide((int)(32768 * movedist.Y), mapping.Scale);
				// Keeps the centre within x 6553600..81920000 and y 16384000..52428800.
				if (mapping.centre.x < 512000 * 128 / 10) {
					mapping.centre.x = 512000 * 128 / 10;
				}
				if (mapping.centre.x > 512000 * 160) {
					mapping.centre.x = 512000 * 160;
				}
				if (mapping.centre.y < 512000 * 32) {
					mapping.centre.y = 512000 * 32;
				}
				if (mapping.centre.y > 512000 * 1024 / 10) {
					mapping.centre.y = 512000 * 1024 / 10;
				}

				int zoom = 1 << 16;
				// zoom starts at 1 << 16, treated as no change by the sound checks below. Triggers
				// shift it by up to 1024 and zoom buttons by 8192; mapscale is then clamped.
				zoom -= (int)(1024 * Input.Trigger(true, true));
				zoom += (int)(1024 * Input.Trigger(false, true));
				if (Input.ButtonHit(Input.Button.MapZoomIn, true, false)) {
					zoom += (1 << 16) / 8;
				}
				if (Input.ButtonHit(Input.Button.MapZoomOut, true, false)) {
					zoom -= (1 << 16) / 8;
				}
				// A zoom sound plays at most once every 20 updates while zooming continues.
				if (zoomsounddelay > 0) {
					zoomsounddelay--;
				}
				if (zoom - (1 << 16) > 0 && zoomsounddelay == 0) {
					Global.soundman.PlaySound("Map_Zoom_In");
					zoomsounddelay = 20;
				}
				if (zoom - (1 << 16) < 0 && zoomsounddelay == 0) {
					Global.soundman.PlaySound("Map_Zoom_Out");
					zoomsounddelay = 20;
				}
				mapscale = Global.LongMultiply(mapscale, zoom);
				if (mapscale < MIN_SCALE) {
					mapscale = MIN_SCALE;
				}
				if (mapscale > MAX_SCALE) {
					mapscale = MAX_SCALE;
				}

				if (Input.ButtonHit(Input.Button.CentreMap, true, true)) {
					centreonplayer = true;
				}
				if (Input.ButtonHit(Input.Button.Map, true, true)) {
					quit = true;
				}

				// The key waits 40 updates after Init, then eases in by an eighth of the gap each
				// update, so its first step from -400 to 100 is 62.5 pixels.
				if (keyondelay > 0) {
					keyondelay--;
				} else {
					keypos.X += (KEY_ON_XPOS - keypos.X) / 8;
				}
			}

			// Any scroll input clears centreonplayer, so following the player stops as soon as the
			// user scrolls.
			if (quit || centreonplayer) {
				mapping.TendCentreTowards(playerpos, (1 << 16) / 8);
			}

			return false;
		}

		static Vector2 GetMouseScrollVector() {
			// Converts the mouse offset from screen centre to about [-1, 1] per axis with up
			// positive. Within 0.7 it returns zero; beyond that the length is (length - 0.7) /
			// 0.4, so an edge's middle gives 0.75 and a corner about 1.79.
			Vector2 mousevec = Input.MousePos - Global.centreScreen;
			mousevec.Y = -mousevec.Y;
			mousevec.X = mousevec.X / (Global.screenWidth / 2f);
			mousevec.Y = mousevec.Y / (Global.screenHeight / 2f);
			if (mousevec.Length() < 0.7f) {
				return Vector2.Zero;
			}
			float length = (mousevec.Length() - 0.7f) / 0.4f;
			mousevec.Normalize();
			return mousevec * length;
		}


		public static void Draw() {
			Vector maptl = mapping.ScreenToMap(Vector2.Zero);
			Vector mapbr = mapping.ScreenToMap(Global.ScreenSize());
			// Rotation can swap the corners, so the min and max of the two are used as the visible
			// range.
			Vector mapminpos = new Vector(Math.Min(maptl.x, mapbr.x), Math.Min(maptl.y, mapbr.y));
			Vector mapmaxpos = new Vector(Math.Max(maptl.x, mapbr.x), Math.Max(maptl.y, mapbr.y));
			// The map renders in two passes, with map objects between them and foreground objects
			// after the second, then fog, and finally the arrows and key on top.
			Global.Map.Render(mapping, mapminpos, mapmaxpos, true, false);
			batch.Begin();
			Objects.RenderMapStuff(batch, mapping, Global.gametime);
			batch.End();
			Global.Map.Render(mapping, mapminpos, mapmaxpos, false, false);
			batch.Begin();
			Objects.RenderForeMapStuff(batch, mapping, Global.gametime);
			batch.End();

			GameProgress.SaveGame.fog.Render(mapping, mapminpos, mapmaxpos);

			batch.Begin();
			playerarrow.Draw(batch, mapping);
			for (int i=0; i<objectivearrows.Count; i++) {
				objectivearrows[i].Draw(batch, mapping);
			}
			DrawKey(keypos);
			batch.End();
		}

		static void DrawKey(Vector2 keypos) {
			batch.Draw(ContentStore.Map.key, keypos, Color.White);

			Vector2 keycontentpos = keypos + new Vector2(48, 42);
			// The save point icon turns once per 128 ticks and the help point icons once per 64,
			// offset by the map angle.
			float savepointangle = MathHelper.TwoPi * (Global.ticker & 0x7f) / 0x80;
			float helppointangle = mapping.Angle + MathHelper.TwoPi * (Global.ticker & 0x3f) / 0x40;
			DrawKeyEntry(keycontentpos + new Vector2(0, 00), "youarehere", 0, 0.2f, TextMan.GetText("MAP_KEY_YOUAREHERE"), null);
			DrawKeyEntry(keycontentpos + new Vector2(0, 48), "nextobjective", 0, 0.2f, TextMan.GetText("MAP_KEY_NEXTOBJECTIVE"), null);
			DrawKeyEntry(keycontentpos + new Vector2(0, 96), "savepointmap00", savepointangle, 0.5f, TextMan.GetText("MAP_KEY_SAVEPOINT"), null);
			DrawKeyEntry(keycontentpos + new Vector2(0, 144), "helppointmap00", helppointangle, 0.5f, TextMan.GetText("MAP_KEY_HELPPOINT"), TextMan.GetText("MAP_KEY_UNSOLVED"));
			DrawKeyEntry(keycontentpos + new Vector2(0, 192), "helppointmap01", helppointangle, 0.5f, TextMan.GetText("MAP_KEY_HELPPOINT"), TextMan.GetText("MAP_KEY_UNSOLVABLE"));
			DrawKeyEntry(keycontentpos + new Vector2(0, 240), "helppointmap02", helppointangle, 0.5f, TextMan.GetText("MAP_KEY_HELPPOINT"), TextMan.GetText("MAP_KEY_SOLVABLE"));
		}

		static void DrawKeyEntry(Vector2 pos, string item, float angle, float scale, string text, string subtext) {
			SpriteSheetRuntime.SpriteSheet sheet = ContentStore.Objects.sheet;
			Rectangle rect = sheet.SourceRectangle(item);
			// The sprite is centred on pos and its text starts 48 pixels to the right. With a
			// subtext, the two lines sit 8 above and 12 below centre at smaller scales.
			Vector2 centre = new Vector2(rect.Width / 2, rect.Height / 2);
			batch.Draw(sheet.Texture, pos, rect, Color.White, angle, centre, scale, SpriteEffects.None, 0);
			pos.X += 48;

			if (subtext != null) {
				Vector2 textpos1 = pos + new Vector2(0, -8);
				TextMan.DrawText(Global.gamefont, batch, text, textpos1, Color.White, 0f, 0.25f, TextMan.DrawFlags.VerCentre);
				Vector2 textpos2 = pos + new Vector2(0, 12);
				TextMan.DrawText(Global.gamefont, batch, subtext, textpos2, Color.White, 0f, 0.20f, TextMan.DrawFlags.VerCentre);
			} else {
				TextMan.DrawText(Global.gamefont, batch, text, pos, Color.White, 0f, 0.25f, TextMan.DrawFlags.VerCentre);
			}
		}
	}
}

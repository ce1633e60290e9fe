/*
 * Loads the game's textures, sprite sheets, fonts, effects, songs and video into static fields,
 * grouped in nested static classes by screen or game area. ContentStore.LoadContent loads the
 * top-level assets and sets Global's two fonts, then calls each nested loader in turn. Every field
 * stays null until that call has run, so it must happen before any code reads them. Asset names
 * are paths relative to the content manager's root. Sprite-sheet groups load one sheet and cut
 * named frame runs from it with SpriteSheetAnimation, while single images are kept as raw
 * Texture2D or wrapped in GameTex.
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
	static class ContentStore
	{
		/// <summary>
		/// Only the asset is held here; starting and stopping it is left to the code that reads
		/// this field.
		/// </summary>
		static public Video upsellvideo;

		static public Texture2D divideline;
		static public Texture2D gradient;

		static public void LoadContent(ContentManager content)
		{
			// The two game fonts are stored on Global rather than in this class, so this call is
			// also what initialises Global.gamefont and Global.chalkfont.
			Global.gamefont = content.Load<SpriteFont>("GameFont");
			Global.chalkfont = content.Load<SpriteFont>("ChalkFont");

			upsellvideo = content.Load<Video>("Upsell");

			divideline = content.Load<Texture2D>("gfx/divideline");
			gradient = content.Load<Texture2D>("gfx/gradient");

			// Each nested loader touches only its own fields and the shared ContentManager. If any
			// asset is missing, ContentManager.Load throws, and the loaders after it never run,
			// leaving their fields null.
			Music.LoadContent(content);
			Map.LoadContent(content);
			Effects.LoadContent(content);
			Player.LoadContent(content);
			Enemies.LoadContent(content);
			Objects.LoadContent(content);
			HUD.LoadContent(content);
			Title.LoadContent(content);
			PowerUpScreen.LoadContent(content);
			Help.LoadContent(content);
		}


		/// <summary>
		/// Holds the songs only; nothing here starts playback.
		/// </summary>
		static public class Music
		{
			/// <summary>
			/// Indexed 0 to 2 in the order loaded below, so any code choosing a track by index must
			/// stay in that range.
			/// </summary>
			public static Song[] ingame;
			public static Song title;

			public static void LoadContent(ContentManager content)
			{
				ingame = new Song[3];
				ingame[0] = content.Load<Song>("music/UpperArea");
				ingame[1] = content.Load<Song>("music/MiddleArea");
				ingame[2] = content.Load<Song>("music/LowerArea");
				title = content.Load<Song>("music/Title");
			}
		}

		static public class Map
		{
			public static Texture2D[] map;
			public static Texture2D mapmap;
			public static SpriteSheetRuntime.SpriteSheet mapmask;
			public static Texture2D key;
			public static Texture2D connectline;

			public static void LoadContent(ContentManager content)
			{
				// Six textures named by a two-digit index: i = 0 loads gfx/map/map00 and i = 5
				// loads gfx/map/map05. Adding a map image means raising this count and supplying
				// the matching asset.
				map = new Texture2D[6];
				for(int i = 0; i < map.Length; i++)
					map[i] = content.Load<Texture2D>("gfx/map/map" + i.ToString("00"));
				mapmap = content.Load<Texture2D>("gfx/map/mapmap");
				// Kept as the raw sheet; no SpriteSheetAnimation is built from it here, so readers
				// index its frames directly.
				mapmask = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/map/mask");
				key = content.Load<Texture2D>("gfx/map/mapkey");
				connectline = content.Load<Texture2D>("gfx/map/connectline");
			}
		}

		/// <summary>
		/// Shader effects, together with the particle textures loaded alongside the gateway and map
		/// effects.
		/// </summary>
		static public class Effects
		{
			public static Effect gateway;
			/// <summary>
			/// Five colour variants of the gateway blob, each a separate texture rather than frames
			/// of one sheet.
			/// </summary>
			public static Texture2D gatewayblobgreen;
			public static Texture2D gatewayblobred;
			public static Texture2D gatewayblobblue;
			public static Texture2D gatewayblobpurple;
			public static Texture2D gatewayblobwhite;

			public static Effect paradoxwarp;

			public static Effect particle;

			public static Effect lighting;

			public static Effect greyscale;

			public static Effect title;

			public static Effect map;
			public static Texture2D waterpart;

			public static void LoadContent(ContentManager content)
			{
				gateway = content.Load<Effect>("fx/gateway");
				gatewayblobgreen = content.Load<Texture2D>("gfx/particles/gatewaygreen");
				gatewayblobred = content.Load<Texture2D>("gfx/particles/gatewayred");
				gatewayblobblue = content.Load<Texture2D>("gfx/particles/gatewayblue");
				gatewayblobpurple = content.Load<Texture2D>("gfx/particles/gatewaypurple");
				gatewayblobwhite = content.Load<Texture2D>("gfx/particles/gatewaywhite");

				paradoxwarp = content.Load<Effect>("fx/paradoxwarp");

				// The asset is named fx/particles, while the field is particle.
				particle = content.Load<Effect>("fx/particles");

				lighting = content.Load<Effect>("fx/lighting");

				greyscale = content.Load<Effect>("fx/greyscale");

				title = content.Load<Effect>("fx/title");

				map = content.Load<Effect>("fx/map");
				waterpart = content.Load<Texture2D>("gfx/particles/water");
			}
		}

		static public class Player
		{
			public static SpriteSheetRuntime.SpriteSheet sheet;
			public static SpriteSheetAnimation body;
			public static SpriteSheetAnimation head;
			public static SpriteSheetAnimation arms;
			public static SpriteSheetAnimation cannons;
			public static SpriteSheetAnimation target;
			public static Texture2D aimviewhaze;

			/// <summary>
			/// Every animation below is cut from this one sheet, so the sheet must be loaded first.
			/// </summary>
			public static void LoadContent(ContentManager content)
			{
				sheet = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/player/player");
				// Frame counts must match the sheet: body starts at the entry body00 and takes the
				// next 24 indices too, 25 frames in all.
				body = new SpriteSheetAnimation(sheet, "body", 25);
				head = new SpriteSheetAnimation(sheet, "head", 12);
				arms = new SpriteSheetAnimation(sheet, "arms", 2);
				// The sheet name is cannon even though the field is cannons; the string is what
				// must match the sheet.
				cannons = new SpriteSheetAnimation(sheet, "cannon", 32);
				target = new SpriteSheetAnimation(sheet, "target", 1);
				// A standalone texture: AimViewHaze samples it with wrapping coordinates, which
				// repeat the whole texture, so a region of a sheet would not tile.
				aimviewhaze = content.Load<Texture2D>("gfx/player/aimviewhaze");
			}
		}

		static public class Enemies
		{
			public static SpriteSheetRuntime.SpriteSheet sheet;
			public static SpriteSheetAnimation shipbody;
			public static SpriteSheetAnimation shipglass;
			public static SpriteSheetAnimation tenticles;
			public static SpriteSheetAnimation monkey;
			public static SpriteSheetAnimation robot;
			public static SpriteSheetAnimation brain;
			public static SpriteSheetAnimation rabbit;
			public static SpriteSheetAnimation zap;

			public static Texture2D brokenglass;
			public static Texture2D blood;

			public static void LoadContent(ContentManager content)
			{
				// All eight enemy animations share this sheet, and the two plain textures after
				// them are loaded separately.
				sheet = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/enemies/enemies");
				shipbody = new SpriteSheetAnimation(sheet, "shipbody", 4);
				// The field shipglass reads sheet frames starting at glass00.
				shipglass = new SpriteSheetAnimation(sheet, "glass", 6);
				tenticles = new SpriteSheetAnimation(sheet, "tenticles", 12);
				monkey = new SpriteSheetAnimation(sheet, "monkey", 13);
				robot = new SpriteSheetAnimation(sheet, "robot", 13);
				brain = new SpriteSheetAnimation(sheet, "brain", 13);
				rabbit = new SpriteSheetAnimation(sheet, "rabbit", 8);
				zap = new SpriteSheetAnimation(sheet, "zap", 6);

				brokenglass = content.Load<Texture2D>("gfx/enemies/brokenglass");
				blood = content.Load<Texture2D>("gfx/enemies/blood");
			}
		}

		static public class Objects
		{
			public static SpriteSheetRuntime.SpriteSheet sheet;
			public static SpriteSheetAnimation backing;
			public static SpriteSheetAnimation barrier;
			public static SpriteSheetAnimation blockswitch;
			public static SpriteSheetAnimation door;
			public static SpriteSheetAnimation dust;
			/// <summary>
			/// An array of four separate animations instead of one animation with more frames.
			/// </summary>
			public static SpriteSheetAnimation[] helppoints;
			public static SpriteSheetAnimation helppointtick;
			public static SpriteSheetAnimation laser;
			public static SpriteSheetAnimation laserswitch;
			public static SpriteSheetAnimation lightswitch;
			public static SpriteSheetAnimation mirror;
			public static SpriteSheetAnimation monitors;
			public static SpriteSheetAnimation orbmain;
			public static SpriteSheetAnimation orbglow;
			public static SpriteSheetAnimation orbswoosh;
			public static SpriteSheetAnimation permagate;
			public static SpriteSheetAnimation platform;
			public static SpriteSheetAnimation[] powerups;
			public static SpriteSheetAnimation savepoint;
			public static SpriteSheetAnimation striplight;
			public static SpriteSheetAnimation swinginglight;
			public static SpriteSheetAnimation lightchain;
			public static SpriteSheetAnimation torch;
			public static SpriteSheetAnimation walllight;
			public static SpriteSheetAnimation spark;

			public static SpriteFont controller_buttons;
			public static SpriteFont keys;
			public static Texture2D laserbeam;
			public static Texture2D steam;
			public static Texture2D dryice;

			public static void LoadContent(ContentManager content)
			{
				sheet = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/objects/objects");
				backing = new SpriteSheetAnimation(sheet, "backing", 9);
				barrier = new SpriteSheetAnimation(sheet, "barrier", 1);
				blockswitch = new SpriteSheetAnimation(sheet, "blockswitch", 4);
				door = new SpriteSheetAnimation(sheet, "door", 3);
				dust = new SpriteSheetAnimation(sheet, "dust", 8);
				// Each sheet name already ends in a two-digit number and gets its own 00 suffix,
				// so helppoints[0] starts at the entry helppoint0000.
				helppoints = new SpriteSheetAnimation[4];
				helppoints[0] = new SpriteSheetAnimation(sheet, "helppoint00", 12);
				helppoints[1] = new SpriteSheetAnimation(sheet, "helppoint01", 12);
				helppoints[2] = new SpriteSheetAnimation(sheet, "helppoint02", 12);
				helppoints[3] = new SpriteSheetAnimation(sheet, "helppoint03", 12);
				helppointtick = new SpriteSheetAnimation(sheet, "helppointtick", 1);
				laser = new SpriteSheetAnimation(sheet, "laser", 1);
				laserswitch = new SpriteSheetAnimation(sheet, "laserswitch", 4);
				lightswitch = new SpriteSheetAnimation(sheet, "lightswitch", 2);
				mirror = new SpriteSheetAnimation(sheet, "mirror", 1);
				monitors = new SpriteSheetAnimation(sheet, "monitor", 3);
				// orbglow is built before orbmain; the order does not matter because each
				// constructor only reads the sheet.
				orbglow = new SpriteSheetAnimation(sheet, "orbglow", 4);
				orbmain = new SpriteSheetAnimation(sheet, "orbmain", 16);
				orbswoosh = new SpriteSheetAnimation(sheet, "orbswoosh", 1);
				permagate = new SpriteSheetAnimation(sheet, "permagate", 7);
				platform = new SpriteSheetAnimation(sheet, "platform", 1);
				// Twelve power-up animations of 8 frames each; i = 11 builds the name powerup11,
				// whose first frame is the entry powerup1100.
				powerups = new SpriteSheetAnimation[12];
				for(int i = 0; i < powerups.Length; i++)
				{
					powerups[i] = new SpriteSheetAnimation(sheet, "powerup" + i.ToString("00"), 8);
				}
				savepoint = new SpriteSheetAnimation(sheet, "savepoint", 12);
				striplight = new SpriteSheetAnimation(sheet, "striplight", 2);
				swinginglight = new SpriteSheetAnimation(sheet, "swinginglight", 2);
				lightchain = new SpriteSheetAnimation(sheet, "lightchain", 1);
				torch = new SpriteSheetAnimation(sheet, "torch", 1);
				walllight = new SpriteSheetAnimation(sheet, "walllight", 2);
				spark = new SpriteSheetAnimation(sheet, "spark", 1);

				// These are SpriteFonts, so they are drawn with SpriteBatch.DrawString rather than
				// as textures.
				controller_buttons = content.Load<SpriteFont>("gfx/objects/controller_buttons");
				keys = content.Load<SpriteFont>("gfx/objects/keys");
				laserbeam = content.Load<Texture2D>("gfx/objects/laserbeam");
				steam = content.Load<Texture2D>("gfx/objects/steam");
				dryice = content.Load<Texture2D>("gfx/objects/dryice");
			}
		}

		static public class HUD
		{
			public static SpriteSheetRuntime.SpriteSheet sheet;
			public static SpriteSheetAnimation gateicons;
			public static SpriteSheetAnimation hearts;
			public static SpriteSheetAnimation playsymbol;
			public static SpriteSheetAnimation saved;
			public static SpriteSheetAnimation timebarmark;
			public static SpriteSheetAnimation triggers;
			public static SpriteSheetAnimation mouse;
			public static SpriteSheetAnimation thoughtbubble;
			public static SpriteSheetAnimation cursor;

			public static Texture2D timebar;

			public static void LoadContent(ContentManager content)
			{
				sheet = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/hud/hud");
				// Frames gateicon00 to gateicon03 under the plural field gateicons; the same
				// singular-name pattern holds for heart and trigger.
				gateicons = new SpriteSheetAnimation(sheet, "gateicon", 4);
				hearts = new SpriteSheetAnimation(sheet, "heart", 2);
				playsymbol = new SpriteSheetAnimation(sheet, "playsymbol", 2);
				saved = new SpriteSheetAnimation(sheet, "saved", 1);
				timebarmark = new SpriteSheetAnimation(sheet, "timebarmark", 1);
				triggers = new SpriteSheetAnimation(sheet, "trigger", 2);
				mouse = new SpriteSheetAnimation(sheet, "mouse", 2);
				thoughtbubble = new SpriteSheetAnimation(sheet, "thoughtbubble", 2);
				cursor = new SpriteSheetAnimation(sheet, "cursor", 1);

				// A full texture kept outside the HUD sheet.
				timebar = content.Load<Texture2D>("gfx/hud/timebar");
			}
		}

		static public class Title
		{
			public static SpriteSheetRuntime.SpriteSheet sheet;
			public static Texture2D front;
			public static Texture2D back;
			public static Texture2D titlehaze;
			public static Texture2D blackboard;
			public static SpriteSheetAnimation blackboardborder;
			public static SpriteSheetAnimation bars;
			public static SpriteSheetAnimation checks;
			/// <summary>
			/// Both arrays wrap whole textures in GameTex, so their Rect is null and their texture
			/// coordinates run from 0 to 1.
			/// </summary>
			public static GameTex[] controllers;
			public static GameTex[] keys;
			public static Texture2D whitepixel;
			public static Texture2D ending;
			public static Texture2D upsellback;
			public static Texture2D[] othergames;
			public static GameTex arrowleft;
			public static GameTex arrowright;

			public static void LoadContent(ContentManager content)
			{
				sheet = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/title/title");
				front = content.Load<Texture2D>("gfx/title/titlefront");
				back = content.Load<Texture2D>("gfx/title/titleback");
				titlehaze = content.Load<Texture2D>("gfx/title/haze");
				blackboard = content.Load<Texture2D>("gfx/title/blackboard");
				blackboardborder = new SpriteSheetAnimation(sheet, "blackboard", 9);
				bars = new SpriteSheetAnimation(sheet, "bar", 6);
				checks = new SpriteSheetAnimation(sheet, "check", 2);
				controllers = new GameTex[5];
				// Loads controller00 to controller04. The array size and the number of assets must
				// agree, or Load throws for the missing name.
				for(int i = 0; i < controllers.Length; i++)
				{
					string name = "gfx/title/controller" + i.ToString("00");
					controllers[i] = new GameTex(content.Load<Texture2D>(name));
				}
				// Same pattern for keys00 to keys04.
				keys = new GameTex[5];
				for(int i = 0; i < keys.Length; i++)
				{
					string name = "gfx/title/keys" + i.ToString("00");
					keys[i] = new GameTex(content.Load<Texture2D>(name));
				}
				whitepixel = content.Load<Texture2D>("gfx/title/whitepixel");
				ending = content.Load<Texture2D>("gfx/title/ending");
				upsellback = content.Load<Texture2D>("gfx/title/upsellback");

				// Five fixed slots filled by hand; the array size and the five assignments must be
				// changed together.
				othergames = new Texture2D[5];
				othergames[0] = content.Load<Texture2D>("gfx/othergames/shuggy");
				othergames[1] = content.Load<Texture2D>("gfx/othergames/growingpains");
				othergames[2] = content.Load<Texture2D>("gfx/othergames/timeslip");
				othergames[3] = content.Load<Texture2D>("gfx/othergames/abombsway");
				othergames[4] = content.Load<Texture2D>("gfx/othergames/abombsclimb");
				// The arrows are wrapped in GameTex so they can use its sizing and Centre, while
				// the other-game images stay raw Texture2D.
				arrowleft = new GameTex(content.Load<Texture2D>("gfx/othergames/arrowleft"));
				arrowright = new GameTex(content.Load<Texture2D>("gfx/othergames/arrowright"));
			}
		}

		static public class PowerUpScreen
		{
			public static Texture2D back;
			public static Texture2D textback;
			public static Texture2D text;

			public static void LoadContent(ContentManager content)
			{
				back = content.Load<Texture2D>("gfx/powerupscreen/powerupback");
				textback = content.Load<Texture2D>("gfx/powerupscreen/poweruptextback");
				text = content.Load<Texture2D>("gfx/powerupscreen/poweruptext");
			}
		}

		static public class Help
		{
			/// <summary>
			/// Fields are named pageNN_MM. Some pages have two images and some only one, for
			/// example page02 has only _00.
			/// </summary>
			public static GameTex page00_00;
			public static GameTex page00_01;
			public static GameTex page01_00;
			public static GameTex page01_01;
			public static GameTex page02_00;
			public static GameTex page03_00;
			public static GameTex page03_01;
			public static GameTex page04_00;
			public static GameTex page05_00;
			public static GameTex page06_00;
			public static GameTex page06_01;
			public static GameTex page07_00;
			public static GameTex page07_01;
			public static GameTex page08_00;
			public static GameTex page08_01;

			public static void LoadContent(ContentManager content)
			{
				// Each image is wrapped whole, so GameTex reports the full texture's Width and
				// Height for it.
				page00_00 = new GameTex(content.Load<Texture2D>("gfx/help/page00_00"));
				page00_01 = new GameTex(content.Load<Texture2D>("gfx/help/page00_01"));
				page01_00 = new GameTex(content.Load<Texture2D>("gfx/help/page01_00"));
				page01_01 = new GameTex(content.Load<Texture2D>("gfx/help/page01_01"));
				page02_00 = new GameTex(content.Load<Texture2D>("gfx/help/page02_00"));
				page03_00 = new GameTex(content.Load<Texture2D>("gfx/help/page03_00"));
				page03_01 = new GameTex(content.Load<Texture2D>("gfx/help/page03_01"));
				page04_00 = new GameTex(content.Load<Texture2D>("gfx/help/page04_00"));
				page05_00 = new GameTex(content.Load<Texture2D>("gfx/help/page05_00"));
				page06_00 = new GameTex(content.Load<Texture2D>("gfx/help/page06_00"));
				page06_01 = new GameTex(content.Load<Texture2D>("gfx/help/page06_01"));
				page07_00 = new GameTex(content.Load<Texture2D>("gfx/help/page07_00"));
				page07_01 = new GameTex(content.Load<Texture2D>("gfx/help/page07_01"));
				page08_00 = new GameTex(content.Load<Texture2D>("gfx/help/page08_00"));
				page08_01 = new GameTex(content.Load<Texture2D>("gfx/help/page08_01"));
			}
		}
	}
}

#region Using Statements
using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.IO;
#endregion

namespace Gateways
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
		// Alter this constant every time to map format changes!
		private const int MAP_VERSION = 0;

        SpriteBatch batch;
        FrameRateCounter framerate;
		FatalFail fatalfail = null;

		Thread initthread;

		Texture2D logotex, logo2tex;

		/// <summary>
		/// Counts Update frames: above 300 the first logo shows, from 300 down the second, at 60
		/// updates a second about ten seconds in all.
		/// </summary>
		private int logocount = 600;

		IScene scene;			// scene variable for state machine

		/// <summary>
		/// Set by the loader thread once loading is done; Update and Draw wait on it before using
		/// scene.
		/// </summary>
		static volatile bool inited = false;

		/// <summary>
		/// Constructor
		/// </summary>
		public Game1()
		{
			Content.RootDirectory = "Content";
			Global.graphics = new GraphicsDeviceManager(this);
			Global.graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
			Global.graphics.PreferredBackBufferWidth = 1280;
			Global.graphics.PreferredBackBufferHeight = 720;

            // On displays smaller than 1280x720 the back buffer shrinks to the desktop size.
            if (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width < 1280 ||
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height < 720)
            {
                Global.graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                Global.graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            }

			Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
            // Called once by hand so the screen size and render targets exist before the first
            // reset event.
            Graphics_DeviceReset(null, null);
            Global.graphics.DeviceReset += Graphics_DeviceReset;

			SamplerState samplestate = new SamplerState();
			samplestate.Filter = TextureFilter.Linear;
			samplestate.AddressU = TextureAddressMode.Clamp;
			samplestate.AddressV = TextureAddressMode.Clamp;
			Global.graphics.GraphicsDevice.SamplerStates[0] = samplestate;

			Global.stencilstate = new DepthStencilState();
			Global.stencilstate.ReferenceStencil = 1;
			Global.stencilstate.DepthBufferEnable = false;
			Global.stencilstate.StencilEnable = true;
			Global.stencilstate.StencilFunction = CompareFunction.Equal;

			batch = new SpriteBatch(Global.graphics.GraphicsDevice);

			logotex = this.Content.Load<Texture2D>("gfx/title/logo");
			logo2tex = this.Content.Load<Texture2D>("gfx/title/logo2");

			MediaPlayer.IsRepeating = true;

			// init the map in the background!
			initthread = new Thread(Init);
			// Loading runs on its own thread so logos and sign-in stay responsive; any failure
			// there is shown through fatalfail.
			initthread.Start();

			base.Initialize();
		}

        void Graphics_DeviceReset(object sender, EventArgs e)
        {
            // do not remove - xbox not updating
            Viewport vp = Global.graphics.GraphicsDevice.Viewport;
            Global.screenWidth = vp.Width;
            Global.screenHeight = Global.graphics.GraphicsDevice.Viewport.Height;
            Global.centreScreen = new Vector2(Global.screenWidth / 2, Global.screenHeight / 2);

            // Set up the orthogonal projection matrix.
            Global.projection = Matrix.CreateOrthographic(Global.screenWidth, -Global.screenHeight, -1, 1);

            RenderTargets.Init();
        }

        protected override void OnExiting(object sender, EventArgs args)
        {
            // wait for thread to finish before exiting
            if (initthread != null)
                initthread.Join();
            base.OnExiting(sender, args);
        }

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
		}

		private System.TimeSpan timecounter;

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			if (fatalfail != null)
			{
				base.Update(gameTime);
				// After a fatal error only the message is drawn, and no further game logic runs.
				return; // don't update anything, just draw the feature
			}
			try
			{
				// timecounter is only decreased here.
				timecounter -= this.TargetElapsedTime;
				// framerate counter
				if (framerate != null)
					framerate.Update(gameTime);

				Input.appactive = IsActive;

				Global.ticker++;  // used for animations

				if (UpdateCheck())
				{
					Input.Update();  // update controller and keyboard input
					if (Input.ButtonHit(Input.Button.FullScreen, true, true))
					{
                        Global.graphics.ToggleFullScreen();
						// Returns straight after the toggle, so this frame the scene and
						// base.Update are skipped.
						return;
					}

					// Handle sounds
					Global.soundman.Update();

					// The new scene starts updating on the next frame; Quit calls Exit without
					// swapping the scene.
					SceneChange change = scene.Update();
					if (change == SceneChange.Title)
						scene = new Title(true);
					if (change == SceneChange.Game)
						scene = new GameScene();
					if (change == SceneChange.Upsell)
						scene = new Upsell();
					if (change == SceneChange.Quit)
						Exit(); 
				}

				base.Update(gameTime);
			}
			catch (Exception e)
			{
				fatalfail = new FatalFail(e);
			}
		}

        private IAsyncResult signoutResult = null;
        private IAsyncResult storageResult = null;

        private bool signinchanged = false;

		/// <summary>
		/// Gates each frame in order: sign-in, then storage choice, then the logo delay, then
		/// loading. A false result skips input and the scene for that frame.
		/// </summary>
		private bool UpdateCheck()	// wait for init thread
		{
            // sign in stuff
            if (!CheckSignIn())
                return false;
            // this stuff takes priority over loading

            // loading stuff
            if (!CheckStorage())
                return false;

			if (logocount > 0)  // delay startup to allow logo to be displayed
			{
				logocount--;
				return false;
			}

			if (!inited) // screen when not inited, wait for thread
				return false;
			// The thread has already set inited, so Join only waits for it to end fully.
			initthread.Join();
			return true;
		}

        private bool CheckSignIn()
        {
            if (signoutResult != null)
            {
                if (!signoutResult.IsCompleted)
                    return false;
                // Once the message box closes the game returns to the title screen.
                scene = new Title(false);
                signoutResult = null;
                Global.CloseGuide();
            }
            if (Input.player == null)
                return true;
            if (!Input.PlayerSignedIn(Input.player.Value))
                signinchanged = true;
            if (signinchanged)
            {
                // OpenGuide can refuse, so the check is tried again each frame until the box can
                // open.
                if (Global.OpenGuide())
                {
                    signoutResult = Guide.BeginShowMessageBox(Input.player.Value, "Signed In Profile Changed",
                        "The signed in profile has changed.  Returning to the title screen.", new string[] {"Ok"},
                        0, MessageBoxIcon.None, null, null);
                    // Forgets the storage device and player so they must be chosen again after the
                    // profile change.
                    Global.usedevice = false;
                    Global.device = null;
                    Input.SetPlayer(null);
                    signinchanged = false;
                }
                return false;
            }
            return true;
        }

        private bool CheckStorage()
        {
            if (storageResult != null)
            {
                if (!storageResult.IsCompleted)
                    return false;
                Global.device = StorageDevice.EndShowSelector(storageResult);
                // Cancelling the selector turns storage use off instead of asking again.
                if (Global.device == null)
                    Global.usedevice = false;
                storageResult = null;
                Global.CloseGuide();
            }
            if (!Global.usedevice)
                return true;
            if (Global.device == null)
            {
                // The selector is shown for the current player; this path expects Input.player to
                // be set.
                if (Global.OpenGuide())
                    storageResult = StorageDevice.BeginShowSelector(Input.player.Value, null, null);
                return false;
            }
            return true;
        }

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			if (fatalfail != null)
			{
				fatalfail.Draw();
				base.Draw(gameTime);
				return;
			}
			try
			{
				Global.graphics.GraphicsDevice.Clear(Color.Black);

				if (logocount > 0)       // if logo still being displayed, handle it here
				{
					// Each logo gets 300 frames; DrawLogo receives 300 down to 1 for both.
					if (logocount > 300)
						DrawLogo(logotex, logocount - 300);
					else
						DrawLogo(logo2tex, logocount);
					return;
				}
                // Blank frames until loading is done, since scene is only set by the loader.
                if (!inited)	// not yet inited, so don't draw any game
                    return;

				scene.Draw();

				if (Input.keysused)	// draw the mouse cursor
				{
					batch.Begin();
					GameTex tex = ContentStore.HUD.cursor[0];
					tex.Draw(batch, Input.MousePos, Color.White, 0, Vector2.Zero, Global.ScreenScaleF, SpriteEffects.None, 0);
					batch.End();
				}

				if (framerate != null)
					framerate.Draw(gameTime);

				base.Draw(gameTime);
			}
			catch (Exception e)
			{
				fatalfail = new FatalFail(e);
			}
		}

		private void DrawLogo(Texture2D logotex, int logocount)
		{
			Vector2 origin = new Vector2(logotex.Width / 2, logotex.Height / 2);
			float scale = Global.screenHeight / (float)logotex.Height;
			float alpha = 0;
			// For a count of 300 to 1: black above 250, fade in to 200, full from 200 to 50, then
			// fade out. For example 225 gives alpha 0.5.
			if (logocount > 250)
				alpha = 0;
			else if (logocount > 200)
				alpha = (250 - logocount) / 50.0f;
			else if (logocount > 50)
				alpha =  1;
			else if (logocount > 0)
				alpha = logocount / 50.0f;
			batch.Begin();
			batch.Draw(logotex, Global.centreScreen, null, new Color(alpha, alpha, alpha), 0, origin, scale, SpriteEffects.None, 0);
			batch.End();
		}

		private void Init()
		{
			try
			{
				ContentStore.LoadContent(this.Content);
				Effect_Lighting.Init();

				// Normal Mode then HardMode
				Global.map_normal = LoadMap("nmap");
                // Both maps load before objects, which may rely on them.
                Global.map_hard = LoadMap("map");
				// Load map objects
				Objects.Load("objects");
				// init gateways
				Gateway.Init(); // for Line of Sight
				// Scene is set before inited so the main thread never sees inited true with no
				// scene.
				scene = new Title(false);
				inited = true;
			}
			catch (Exception e)
			{
				fatalfail = new FatalFail(e);
			}
		}

        private Map LoadMap(string filename)
        {
            Stream file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader reader = new BinaryReader(file);

			try
			{
				// read header
				int version = reader.ReadInt32();
				// Any version other than MAP_VERSION is refused before the body is parsed.
				if (version != MAP_VERSION)
					throw new Exception("Unknown map version");

				return new Map(reader);
			}
			finally
			{
				reader.Close();
				file.Close();
			}
        }
	}

	/// <summary>
	/// This is a game component that implements IUpdateable.
	/// </summary>
	public class FrameRateCounter : Microsoft.Xna.Framework.DrawableGameComponent
	{
		SpriteBatch spriteBatch;
		int frameRate = 0;
		int frameCounter = 0;
		TimeSpan elapsedTime = TimeSpan.Zero;

		public FrameRateCounter(Game game)
			: base(game)
		{
			spriteBatch = new SpriteBatch(Global.graphics.GraphicsDevice);
		}

		public override void  Update(GameTime gameTime)
		{
			 elapsedTime += gameTime.ElapsedGameTime;

			 // Each time the count passes a second, the frames drawn in that time become the shown
			 // rate.
			 if (elapsedTime > TimeSpan.FromSeconds(1))
			 {
				 elapsedTime -= TimeSpan.FromSeconds(1);
				 frameRate = frameCounter;
				 frameCounter = 0;
			 }
		}

		public override void Draw(GameTime gameTime)
		{
			frameCounter++;

			string fps = string.Format("fps: {0}", frameRate);

			spriteBatch.Begin();
			if (Global.gamefont != null)
			{
				// Drawn twice, offset by one pixel, to give a dark shadow behind the white text.
				spriteBatch.DrawString(Global.gamefont, fps, new Vector2(33, 33), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
				spriteBatch.DrawString(Global.gamefont, fps, new Vector2(32, 32), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			}
			spriteBatch.End();
		}
	}

	public class FatalFail
	{
		const float SCALE = 0.7f; // text scale

		private SpriteBatch batch;
		private Exception e;

		public FatalFail(Exception e)
		{
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
			this.e = e;
		}

		public void Draw()
		{
			// Draws to the back buffer even if the error happened mid-way through a render target.
			Global.graphics.GraphicsDevice.SetRenderTarget(null);
			Global.graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

			batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			Vector2 pos = new Vector2(80, 80);
			TextMan.DrawText(Global.gamefont, batch, e.Message, pos, Color.White, 0, 0.4f, TextMan.DrawFlags.None);
			Vector2 size = TextMan.MeasureText(Global.gamefont, e.Message, new Vector2(0.4f));
			pos.Y += size.Y + 32;
			TextMan.DrawText(Global.gamefont, batch, e.StackTrace, pos, Color.White, 0, 0.3f, TextMan.DrawFlags.None);
			batch.End();
		}
	}
}

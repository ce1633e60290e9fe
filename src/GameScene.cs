/*
 * Runs the in-game scene: each frame Update picks one mode in priority order (credits, pause menu,
 * death countdown, map screen, story bubble, normal play), and Draw renders the matching view. On
 * death, Load reloads the objects after DEAD_TIME frames while Draw fades the world out. Finishing
 * the game fades the screen to white and then hands over to Credits, whose end returns to the
 * title. Draw shows only black until Update has run one normal play step, because firstupdate is
 * set only there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class GameScene : IScene
	{
        /// <summary>
        /// Number of frames from death to reload, and also the divisor for the death fade: at a
        /// deadtimer of 75 the world draws at alpha 0.5.
        /// </summary>
        private const int DEAD_TIME = 150;

        SpriteBatch batch;
		MapRenderer renderer;
        PauseMenu pausemenu;
        Credits credits;
        ThoughtBubble thoughtbubble;
		/// <summary>
		/// deadtimer counts down while the player is dead; completecount counts frames since
		/// completion and drives both the white fade and the start of the credits.
		/// </summary>
		int deadtimer, completecount;
		bool mapscreen;
        /// <summary>
        /// lastdemo holds the trial state seen at start so the switch to the full game is handled
        /// once; firstupdate keeps Draw black until a normal play step has run.
        /// </summary>
        bool lastdemo, firstupdate;
		
		/// <summary>
		/// Scratch mapping rebuilt every Draw from the player's mapping, so the screen scale is
		/// applied without writing to the player's own mapping.
		/// </summary>
		Map.Mapping mapping;
		
		public GameScene()
		{
			this.batch = new SpriteBatch(Global.graphics.GraphicsDevice);
			Global.gametime = 50;
            Platform.ResetPlatforms();
			// Load runs before the renderer is created and sets deadtimer, so the death countdown
			// starts full.
			Load();
			renderer = new MapRenderer();
            lastdemo = Global.IsTrialMode;
			mapping = new Map.Mapping();
		}
		
		public SceneChange Update()
		{
            if (credits != null)
            {
                // While the credits run, nothing else updates; a true result ends the scene.
                if (credits.Update())
                    return SceneChange.Title;
                return SceneChange.None;
            }
            UpdateMusic();
            if (pausemenu != null)
            {
                PauseMenu.Action pmaction;
                pmaction = pausemenu.Update();
                if (pmaction == PauseMenu.Action.Resume)
                    pausemenu = null;
                if (pmaction == PauseMenu.Action.Quit)
                    return SceneChange.Title;
                // The pause button closes the menu as well as its Resume action does; the
                // completion check below still runs while paused.
                if (Input.ButtonHit(Input.Button.Pause, true, true))
                    pausemenu = null;
            }
			else
			{
                // Opening the guide overlay also pauses; both are ignored once the player is
                // complete, so the pause menu can't open during the completion fade.
                if ((Input.ButtonHit(Input.Button.Pause, true, true) ||
                    Global.GuideVisible) && !Objects.player.Complete)
                {
                    pausemenu = new PauseMenu();
                }
				else if (Objects.player.Dead)
				{
					// Pre-decrement, so the reload happens on the 150th dead frame; Load then
					// resets the timer for the next death.
					if (--deadtimer == 0)
						Load();
				}
				else if (mapscreen)
				{
                    if (MapScreen.Update())
                    {
                        mapscreen = false;
                        Global.soundman.PlaySound("Map_Close");
                    }
				}
                else if (thoughtbubble != null)
                {
                    if (thoughtbubble.Update())
                    {
                        thoughtbubble = null;
                        renderer.Freeze = false;
                    }
                }
				else
				{
                    if (Input.ButtonHit(Input.Button.Map, true, true) &&
                        !Objects.player.Complete)
                    {
                        // r is the view angle in quarter turns: an Angle of π gives 2 and π/4
                        // gives 0.5. The map opens only when r is exactly a whole number, that is,
                        // at exact multiples of π/2.
                        float r = Objects.player.Mapping.Angle / (float)Math.PI * 2;
                        if (r == (float)Math.Floor(r))
                        {
                            mapscreen = true;
                            MapScreen.Init(Objects.player.Mapping);
                            Global.soundman.PlaySound("Map_Open");
                        }
                    }

					Global.gametime++;
					Objects.Update();
                    GatewayChecker.Update();
					AimViewHaze.Update();
                    thoughtbubble = Objects.CheckStory();
                    // Freeze is set before renderer.Update, so the renderer is frozen on the same
                    // frame the bubble appears; it is cleared when the bubble's Update reports
                    // done.
                    if (thoughtbubble != null)
                        renderer.Freeze = true;
					renderer.Update();
                    GameProgress.Update();
                    Effect_ScanLines.Update();

                    // Runs once when trial mode turns off during play, so the map and objects
                    // refresh their demo-dependent state.
                    if (lastdemo && !Global.IsTrialMode)
                    {
                        Global.Map.UpdateDemoState();
                        Objects.UpdateDemoState();
                        lastdemo = false;
                    }

                    firstupdate = true;
				}
			}

            if (Objects.player.Complete)
            {
                // Counts every frame after completion; at 300 the credits start, after Draw's
                // white fade (completecount / 200) has reached full at 200.
                if (++completecount == 300)
                    credits = new Credits();
            }
            
			return SceneChange.None;
		}

        /// <summary>
        /// Picks a track from the player's centre by region, testing the branches in order so
        /// earlier ones win. For example, a centre of (300, 500) fails the first two tests and the
        /// third (y not over 576, x not over 612), so it gets track 1.
        /// </summary>
        private void UpdateMusic()
        {
            Vector v = Objects.player.Centre;
            if (v.MainX < 288 && v.MainY < 448)
            {
                Global.soundman.PlayMusic(ContentStore.Music.ingame[0]);
            }
            else if (v.MainY < 422 ||
                (v.MainX > 740 && v.MainY < 512) ||
                v.MainX > 1032)
            {
                Global.soundman.PlayMusic(ContentStore.Music.ingame[0]);
            }
            else if (v.MainX < 752 &&
                (v.MainY > 576 || (v.MainX > 612 && v.MainY > 550)))
            {
                Global.soundman.PlayMusic(ContentStore.Music.ingame[2]);
            }
            else
            {
                Global.soundman.PlayMusic(ContentStore.Music.ingame[1]);
            }
        }

		public void Draw()
		{
            float alpha = 1f;

            if (!firstupdate)
            {
                Global.graphics.GraphicsDevice.Clear(Color.Black);
                return;
            }

            if (credits != null)
            {
                credits.Draw();
                return;
            }

            if (mapscreen)
            {
                MapScreen.Draw();
            }
            else
            {
                if (Objects.player.Dead)
                    alpha = deadtimer / (float)DEAD_TIME;

                mapping.centre = Objects.player.Mapping.centre;
                // The screen scale is folded into the copy only, for this frame's render.
                mapping.Scale = Global.LongMultiply(Objects.player.Mapping.Scale,
                    Global.ScreenScale);
                mapping.Angle = Objects.player.Mapping.Angle;

                renderer.Render(mapping, alpha);

                GameProgress.Render();
                if (thoughtbubble != null)
                    thoughtbubble.Draw();

                Effect_ScanLines.Draw(Objects.player.Mapping);
            }

            if (completecount > 0)
            {
                Rectangle rect = new Rectangle(0, 0, Global.screenWidth,
                    Global.screenHeight);
                // Alpha grows with completecount: 100 gives 0.5, and 200 or more gives full white.
                Color color = new Color(1, 1, 1, completecount / 200.0f);

                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                batch.Draw(ContentStore.Title.whitepixel, rect, null, color);
                batch.End();
            }

            // The pause menu is drawn last so it sits above the white fade.
            if (pausemenu != null)
                pausemenu.Draw();
		}

		void Load()
		{
			// Difficulty 0 loads the "nobjects" set; any other value loads "objects".
			if (GameProgress.SaveGame.difficulty == 0)
				Objects.Load("nobjects");
			else 
				Objects.Load("objects");
			deadtimer = DEAD_TIME;
			mapscreen = false;
			Objects.ReadGameProgress();
			GateSelector.CancelAllGates(true);
			GateSelector.Selected = (int)GateSelector.Type.Normal;
		}
	}
}

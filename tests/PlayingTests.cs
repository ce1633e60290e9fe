/*
 * Drives the test level through Play as a player would: each test starts at the title, presses
 * keys frame by frame, and checks GameScene, the player and the save by reading private fields
 * through reflection. The helpers chain in a fixed order: StartGame reaches the level,
 * CloseThoughts clears the story bubbles that freeze the world, and Put, WalkFrom or Stomp place
 * the player before keys are held. Each test body runs inside Play.Run on the game's thread and
 * ends with Finish, which waits for any save still being written and leaves GameScene, so the next
 * test starts from a settled save.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Gateways.Tests
{
    /// <summary>Playing the test level: each job of GameScene, started from the title as a player does.</summary>
    public class PlayingTests
    {
        /// <summary>
        /// Positions are fixed point with 65536 units to a tile; dividing a coordinate by this
        /// gives the tile value that Put expects.
        /// </summary>
        const int TILE = 65536;

        /// <summary>Title, Enter for START, Enter on slot 1, Enter on Start game (a fresh slot unless continuing).</summary>
        static GameScene StartGame(bool fresh = true)
        {
            Play.StartTitle();
            Play.Frame(3);
            Play.Press(Keys.Enter);
            Play.Frame(2);
            // The save id and the deletion are set after START is taken and before the slot is
            // chosen, so with fresh the slot is read as empty when the next Enter picks it.
            GameProgress.SaveId = 0;
            if (fresh)
                GameProgress.DeleteSave(0);
            Play.Press(Keys.Enter);
            Play.Press(Keys.Enter);
            Play.Frame(2);
            // The test fails here if the menus led to any other scene; otherwise the scene comes
            // back already cast.
            return Assert.IsType<GameScene>(Play.Scene);
        }

        static void CloseThoughts(GameScene scene)
        {
            // shut counts checks in a row that found no bubble, and one closed bubble can be
            // followed by another, so three empty checks 10 frames apart (30 frames) are needed to
            // stop. For example, a bubble closes, shut becomes 1, and 10 frames pass; if a new
            // bubble then appears, shut drops to 0 and Space is pressed again. The 600 limit keeps
            // a bubble that never closes from hanging the test.
            for (int i = 0, shut = 0; i < 600 && shut < 3; i++)
            {
                shut = Play.Field(scene, "thoughtbubble") == null ? shut + 1 : 0;
                if (shut == 0) Play.Press(Keys.Space); else Play.Frame(10);
            }
            Assert.Null(Play.Field(scene, "thoughtbubble"));
        }

        static GameScene Playing()
        {
            GameScene scene = StartGame();
            CloseThoughts(scene);
            return scene;
        }

        static int Lives
        {
            get { return (int)Play.Field(Objects.player, "lives"); }
        }

        static int Hits(int enemy)
        {
            // The enemy is found by object id, and its hit count is the length of its private
            // hittimes list.
            return ((System.Collections.Generic.List<int>)Play.Field(Objects.GetId(enemy), "hittimes")).Count;
        }

        /// <summary>Stands the player still for 20 safe frames (the spikes' respawn places), then walks right.</summary>
        static void WalkFrom(float x, Func<bool> until, int frames = 200)
        {
            // Row 533 is the floor these tests stand on: the player's feet are put there.
            Play.Put(x, 533);
            // The respawn checks in the spike test (column 611) depend on these still frames
            // coming before the walk.
            Play.Frame(20);
            Play.Hold(Keys.D, until, frames);
        }

        static void Stomp(int enemy)
        {
            // There are up to five drops. Each puts the player six tiles above the floor row at
            // the enemy's current centre column, so a moving enemy is followed, and the drops stop
            // as soon as one hit is recorded.
            for (int i = 0; i < 5 && Hits(enemy) == 0; i++)
            {
                Play.Put(Objects.GetId(enemy).Centre.x / (float)TILE, 527);
                Play.Frame(10);
            }
        }

        static object Static(Type type, string name)
        {
            // Unlike Play.Field, which walks up the base types, this looks only in the given type,
            // and only at private static fields.
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// When there is a save thread, it is joined so the next test's deletion and loading of
        /// saves start only after it ends. Then a Title is set and one frame is run.
        /// </summary>
        static void Finish()
        {
            ((Thread)Static(typeof(GameProgress), "savethread"))?.Join();
            Play.Scene = new Title(false);
            Play.Frame();
        }

        [Fact]
        public void NewGameStartsAtTheSavePointThenWalksAndJumpsHigherWhileHeld()
        {
            Play.Run(() =>
            {
                GameScene scene = StartGame();
                // A new game opens with a story bubble, with the player standing at save point
                // 344: centre column 557, feet on row 533.
                Assert.NotNull(Play.Field(scene, "thoughtbubble"));
                Assert.Equal(557, Objects.player.Centre.MainX);
                Assert.Equal(533, (Objects.player.Pos + Objects.player.Size).MainY);
                Vector start = Objects.player.Pos;
                Play.Press(20, Keys.D);
                Assert.Equal(start, Objects.player.Pos);   // the bubble pauses the world
                CloseThoughts(scene);
                // Ten frames let the player settle before its y is taken as the floor level.
                Play.Frame(10);
                int floor = Objects.player.Pos.y;
                int t0 = Global.gametime;
                Play.Press(20, Keys.D);
                // For a failed run, the message shows game time, positions and each state that
                // could stop movement: pause menu, map, app focus and blocked input.
                Assert.True(Objects.player.Pos.x > start.x + TILE, $"{t0} {Global.gametime} {start.x} {Objects.player.Pos.x} {Play.Field(scene, "pausemenu")} {Play.Field(scene, "mapscreen")} {Input.appactive} {Play.Field(Objects.player, "blockinput")}");
                // y shrinks upwards, so the height of a jump is the floor y minus the smallest y
                // seen in the 60 frames after the key is let go. Those 60 frames must also end
                // with the player back on the same y.
                int Peak(int frames)
                {
                    int top = floor;
                    Play.Press(frames, Keys.W);
                    for (int i = 0; i < 60; i++) { top = Math.Min(top, Objects.player.Pos.y); Play.Frame(); }
                    Assert.Equal(floor, Objects.player.Pos.y);   // landed
                    return floor - top;
                }
                // A one-frame tap must clear more than a tile, and a 40-frame hold must rise more
                // than one tile above the tap.
                int tapped = Peak(1), held = Peak(40);
                Assert.True(tapped > TILE);
                Assert.True(held > tapped + TILE);
                Finish();
            });
        }

        [Fact]
        public void ACollectableCountsOnceAndExtrasChangeTheirCounts()
        {
            Play.Run(() =>
            {
                StartGame();
                Orb orb = (Orb)Objects.GetId(366);
                // The second call, with an earlier time, must neither count the orb again nor add
                // a second deleted object.
                orb.Collected(Global.gametime);
                orb.Collected(Global.gametime - 5);
                Assert.Equal(1, GameProgress.SaveGame.OrbCount);
                Assert.Single(GameProgress.SaveGame.DeletedObjects);
                GameProgress save = GameProgress.SaveGame;
                // After one of each power-up, the heart has raised max hearts and the current
                // lives to 4, and the extra time has added 200 over POWER_ORBS.
                save.CollectedPowerUp(PowerUp.PowerUpType.Heart);
                save.CollectedPowerUp(PowerUp.PowerUpType.JumpBoost);
                save.CollectedPowerUp(PowerUp.PowerUpType.ExtraEcho);
                save.CollectedPowerUp(PowerUp.PowerUpType.ExtraTime);
                Assert.Equal(4, save.MaxHearts);
                Assert.Equal(4, Lives);
                Assert.Equal(1, save.JumpBoosts);
                Assert.Equal(3, save.PastEchoes);
                Assert.Equal(GameProgress.POWER_ORBS + 200, save.TimeSlipLength);
                Finish();
            });
        }

        [Fact]
        public void EscPausesAndThePauseMenuOpensEachItem()
        {
            Play.Run(() =>
            {
                GameScene scene = Playing();
                Play.Press(Keys.Escape);
                PauseMenu menu = Assert.IsType<PauseMenu>(Play.Field(scene, "pausemenu"));
                // While the game is paused, game time must stay the same over ten frames.
                int time = Global.gametime;
                Play.Frame(10);
                Assert.Equal(time, Global.gametime);
                Type[] subs = { typeof(OptionsMenu), typeof(ControlsMenu), typeof(HelpMenu), typeof(OtherGamesMenu) };
                for (int i = 0; i < subs.Length; i++)
                {
                    // The cursor starts on Return to game at each opening, so item i of subs takes
                    // i + 1 presses; HelpMenu (i = 2), for example, takes three.
                    for (int j = 0; j <= i; j++)
                        Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.IsType(subs[i], Play.Field(menu, "submenu"));
                    Play.Press(Keys.Escape);   // leaves the submenu and the pause menu
                    Assert.Null(Play.Field(scene, "pausemenu"));
                    Play.Press(Keys.Escape);
                    // The menu is read again so the next submenu check looks at the menu the scene
                    // now holds.
                    menu = (PauseMenu)Play.Field(scene, "pausemenu");
                }
                Play.Press(Keys.Enter);   // Return to game
                Assert.Null(Play.Field(scene, "pausemenu"));
                Play.Press(Keys.Escape);
                // Five presses down pass Return to game's four submenus and land on the entry
                // after them.
                for (int j = 0; j < 5; j++)
                    Play.Press(Keys.Down);
                Play.Press(Keys.Enter);   // Exit to main menu
                Assert.IsType<Title>(Play.Scene);
                Finish();
            });
        }

        [Fact]
        public void MTheMapScrollsZoomsCentresAndCloses()
        {
            Play.Run(() =>
            {
                GameScene scene = Playing();
                Play.Press(Keys.M);
                Assert.True((bool)Play.Field(scene, "mapscreen"));
                // Sixty frames let the map open before its centre is read.
                Play.Frame(60);
                Map.Mapping map = MapScreen.Mapping;
                int x = map.centre.x;
                // Holding Right for 30 frames must scroll more than four tiles; Space then brings
                // the centre back within a tile of where it started.
                Play.Press(30, Keys.Right);
                Assert.True(map.centre.x > x + 4 * TILE);
                Play.Press(Keys.Space);
                Play.Frame(60);
                Assert.InRange(map.centre.x, x - TILE, x + TILE);
                int scale = (int)Static(typeof(MapScreen), "mapscale");
                Play.Wheel(1);   // wheel up zooms in
                Play.Frame();
                Assert.True((int)Static(typeof(MapScreen), "mapscale") > scale);
                // Two notches down from the zoomed-in scale must end below the starting scale.
                Play.Wheel(-1);
                Play.Frame();
                Play.Wheel(-1);
                Play.Frame();
                Assert.True((int)Static(typeof(MapScreen), "mapscale") < scale);
                // Fog in the grid's first cells, drawn with neighbours beyond its edge.
                GameProgress.SaveGame.fog[MapFog.FOG_AREA, MapFog.FOG_AREA] = true;
                // Shifting by 16 turns tiles into fixed point, so the render spans from the origin
                // to FOG_AREA tiles on each axis.
                GameProgress.SaveGame.fog.Render(map, new Vector(0, 0), new Vector(MapFog.FOG_AREA << 16, MapFog.FOG_AREA << 16));
                GameProgress.SaveGame.fog[0, 0] = true;
                Play.Press(Keys.M);
                // Closing the map can take frames, so up to 300 are run until the map flag drops.
                for (int i = 0; i < 300 && (bool)Play.Field(scene, "mapscreen"); i++)
                    Play.Frame();
                Assert.False((bool)Play.Field(scene, "mapscreen"));
                // With the final objective gone, the map opens with no objective arrow.
                Objects.RemoveItem(Objects.GetId(1364));
                Play.Press(Keys.M);
                Assert.True((bool)Play.Field(scene, "mapscreen"));
                Finish();
            });
        }

        [Fact]
        public void TutorialBoxesShowAndFadeAndThoughtsPageWithJump()
        {
            Play.Run(() =>
            {
                GameScene scene = StartGame();
                ThoughtBubble bubble = (ThoughtBubble)Play.Field(scene, "thoughtbubble");
                Assert.True(((string[])Play.Field(bubble, "pages")).Length > 1);
                // Once 100 frames have passed, the two Space presses leave the bubble on its
                // second page (index 1).
                Play.Frame(100);
                Play.Press(Keys.Space);
                Play.Press(Keys.Space);
                Assert.Equal(1, (int)Play.Field(bubble, "page"));
                CloseThoughts(scene);
                Play.Frame(5);
                // Single also fails if the render list holds no PowerOrb tutorial box or more than
                // one.
                TutorialBox orbbox = Objects.renderlist.OfType<TutorialBox>().Single(b => (GameProgress.Tutorial)Play.Field(b, "tutorial") == GameProgress.Tutorial.PowerOrb);
                Assert.True(GameProgress.SaveGame.SeenTutorial(GameProgress.Tutorial.Initial));
                // Walking right for 30 frames and then waiting 60 must take the box out of the
                // render list.
                Play.Press(30, Keys.D);
                Play.Frame(60);
                Assert.DoesNotContain(orbbox, Objects.renderlist);
                Finish();
            });
        }

        [Fact]
        public void SpikesCostALifeEachAndWithNoneLeftTheScreenFadesAndReloadsAtTheSavePoint()
        {
            Play.Run(() =>
            {
                GameScene scene = Playing();
                // Walking right from column 611 must reach the spikes within 100 frames.
                WalkFrom(611, () => Lives < 3, 100);
                Assert.Equal(2, Lives);
                Assert.Equal(611, Objects.player.Centre.MainX);   // back where it last stood safely
                Play.Frame();
                // Each further walk into the spikes from the respawn place costs one more life,
                // until none are left.
                Play.Hold(Keys.D, () => Lives < 2, 100);
                Play.Frame();
                Play.Hold(Keys.D, () => Lives < 1, 100);
                Assert.True(Objects.player.Dead);
                // About 75 frames after death, the timer sits between 70 and 80, and the player
                // stays where it died, one column right of the respawn place.
                Play.Frame(75);
                Assert.InRange((int)Play.Field(scene, "deadtimer"), 70, 80);   // Draw fades by it
                Assert.Equal(612, Objects.player.Centre.MainX);
                // Eighty more frames finish the reload: the player is alive again with 3 lives.
                Play.Frame(80);
                Assert.False(Objects.player.Dead);
                Assert.Equal(3, Lives);
                Assert.Equal(557, Objects.player.Centre.MainX);   // save point 344
                Finish();
            });
        }

        [Fact]
        public void EnemiesMoveAStompCostsTheEnemyALifeAndASideHitCostsThePlayerOne()
        {
            Play.Run(() =>
            {
                Playing();
                Play.Put(640, 533);
                Vector robot = Objects.GetId(1632).Pos;
                // The robot must have moved on its own within 30 frames.
                Play.Frame(30);
                Assert.NotEqual(robot, Objects.GetId(1632).Pos);
                Stomp(1632);
                Assert.Equal(1, Hits(1632));
                Assert.Equal(3, Lives);
                // Walking into enemy 1633 from the side costs the player a life and leaves the
                // enemy with no hit.
                WalkFrom(654, () => Lives < 3, 150);
                Assert.Equal(2, Lives);
                Assert.Equal(0, Hits(1633));
                Play.Frame(5);
                Assert.True(Objects.player.Centre.x < Objects.GetId(1633).Centre.x - TILE);   // knocked back
                Finish();
            });
        }

        [Fact]
        public void WalkingOverAnOrbCountsItAndOverAPowerUpSavesShowsItsScreenAndSelectsItsGun()
        {
            Play.Run(() =>
            {
                GameScene scene = Playing();
                // D is held until the first orb is reached, and exactly one must have been
                // counted.
                Play.Hold(Keys.D, () => GameProgress.SaveGame.OrbCount > 0);
                Assert.Equal(1, GameProgress.SaveGame.OrbCount);
                Play.Frame(2);
                // Two frames later, no collectable may still be mid-collection, the renderer's orb
                // display must show 1, and one orb swoosh must have flag 4 set.
                Assert.DoesNotContain(Objects.collectables, c => c.CollectTime != null);
                Assert.Equal(1, (int)Play.Field(Play.Field(scene, "renderer"), "orbdisplay"));
                Assert.Contains((OrbSwoosh[])Static(typeof(OrbSwoosh), "swooshes"), s => (Convert.ToInt32(Play.Field(s, "flags")) & 4) != 0);   // Active
                // The walk goes on from column 693 until the save point changes. The power-up
                // reached there saves at 1603, marks Scaling collected, starts its screen sliding
                // on and selects gun 1.
                WalkFrom(693, () => GameProgress.SaveGame.SavePointId != 344);
                Assert.Equal(1603, GameProgress.SaveGame.SavePointId);
                Assert.True(GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Scaling));
                Assert.NotNull(Static(typeof(PowerUpScreen), "slideon"));
                Assert.Equal(1, GateSelector.Selected);
                Finish();
            });
        }

        [Fact]
        public void ASavePointHealsAndSavesAndContinueStartsThereWithWhatWasCollected()
        {
            Play.Run(() =>
            {
                Playing();
                // Seventy frames after the stomp, the enemy is past its death time and listed in
                // the save's deleted objects.
                Stomp(1633);
                Play.Frame(70);
                Assert.Contains(1633, GameProgress.SaveGame.DeletedObjects);   // gone after its death time
                WalkFrom(606, () => Lives < 3, 100);   // over the gun 193, which saves, into the spikes
                Play.Put(700, 533);
                Play.Frame(60);   // away from any save point as long as the walk here takes
                // Reaching save point 348 heals: lives are back to 3 after the spikes.
                Play.Hold(Keys.D, () => GameProgress.SaveGame.SavePointId == 348, 60);
                Assert.Equal(348, GameProgress.SaveGame.SavePointId);
                Assert.Equal(3, Lives);
                // With autosave off, 60 frames at save point 344 must leave the saved point at 348
                // until S is pressed.
                GameProgress.SaveGame.autosave = false;
                Play.Put(556, 533);   // save point 344: with autosave off only S saves
                Play.Frame(60);
                Assert.Equal(348, GameProgress.SaveGame.SavePointId);
                Play.Press(Keys.S);
                Assert.Equal(344, GameProgress.SaveGame.SavePointId);
                GameProgress.SaveGame.autosave = true;
                Play.Put(700, 533);
                Play.Frame(60);
                // The save thread is joined after this so that the continued game loads this last
                // save.
                Play.Hold(Keys.D, () => GameProgress.SaveGame.SavePointId == 348, 60);
                ((Thread)Static(typeof(GameProgress), "savethread")).Join();
                // Continuing from the slot must put the player at save point 348 (column 705, feet
                // on row 533), with the stomped enemy counted and gone and the Gateway item still
                // collected.
                StartGame(false);
                Assert.Equal(705, Objects.player.Centre.MainX);
                Assert.Equal(533, (Objects.player.Pos + Objects.player.Size).MainY);
                Assert.Equal(1, GameProgress.SaveGame.EnemiesKilled);
                Assert.DoesNotContain(Objects.GetId(1633), Objects.enemies);
                Assert.True(GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway));
                Finish();
            });
        }
    }
}

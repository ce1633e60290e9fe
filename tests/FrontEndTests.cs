/*
 * Drives the game's front end through the Play helper: each test restarts the title as a fresh run
 * would, writes save slots with Progress and reads them back through the slot cards. Private state
 * is reached by reflection, through Play.Field for instance fields and the Hidden flags for the
 * static save thread. Saves are written on that thread, so every check of the file on disk waits
 * on it with Saved first. Each test runs its body inside Play.Run and ends with Fresh in a finally
 * block, so a failed assertion still leaves empty slots on disk and default volumes for the next
 * test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Gateways.Tests
{
    /// <summary>The front end from the title into the game: save slots, the main menu and its
    /// submenus, the options, the upsell screen and the save file kept through the storage stand-in.</summary>
    public class FrontEndTests
    {
        /// <summary>
        /// Private static members, used to reach GameProgress's save thread.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>Each test starts from fresh slots on disk, whatever a test of another class saved.</summary>
        public FrontEndTests() { Play.Run(Fresh); }

        /// <summary>Waits for the save thread, so the file on disk is whole.</summary>
        static void Saved()
        {
            ((Thread)typeof(GameProgress).GetField("savethread", Hidden).GetValue(null))?.Join();
        }

        /// <summary>Starts again as a new run does: no profile, no storage device, nothing in
        /// memory, default volumes; then START is pressed and the save slots show.</summary>
        static Title Restart()
        {
            // These deletions clear only the slots in memory: START reads the file again, which is
            // how the first test still finds slot 1 saved after calling this.
            for (int i = 0; i < 3; i++)
                GameProgress.DeleteSave(i);
            // The tests count slots from 0 here: one Right moves the selection to slot 1.
            GameProgress.SaveId = 0;
            // Default volumes, so any other volume seen after a slot is chosen must have come from
            // that slot's save.
            Global.soundman.SoundVolume = 128;
            Global.soundman.MusicVolume = 128;
            Title title = Play.StartTitle();
            // The frames on each side of the press let the title react before loadmenu is checked.
            Play.Frame(2);
            Play.Press(Keys.Enter);
            Play.Frame(2);
            Assert.NotNull(Play.Field(title, "loadmenu"));
            return title;
        }

        /// <summary>Slot id gets the gateway gun and orb 366, and is saved at save point 344 with
        /// these volumes, as touching a save point does.</summary>
        static void Progress(int id, byte sound, byte music)
        {
            GameProgress.SaveId = id;
            GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.NormalGateway);
            // Marks orb 366 as taken, which is what gives the card one orb and one percent in the
            // first test.
            GameProgress.SaveGame.DeleteObject(366);
            Global.soundman.SoundVolume = sound;
            Global.soundman.MusicVolume = music;
            // Save point 344 is read back as SavePointId in the save-file test.
            GameProgress.Save(344);
            Saved();
        }

        static GameProgress Card(Title title, int slot)
        {
            // Goes through private fields: the title's loadmenu, its saveitems array, then the
            // slot's game.
            Array cards = (Array)Play.Field(Play.Field(title, "loadmenu"), "saveitems");
            return (GameProgress)Play.Field(cards.GetValue(slot), "game");
        }

        /// <summary>Fresh slots in memory and on disk, default volumes, and a title showing.</summary>
        static void Fresh()
        {
            // Restart has just loaded whatever the file held, so the slots are deleted again after
            // it and the empty set is written out with Save.
            Restart();
            for (int i = 0; i < 3; i++)
                GameProgress.DeleteSave(i);
            GameProgress.Save();
            Saved();
            // Leaves a plain title as the scene; the next Restart builds its own.
            Play.Scene = new Title(false);
        }

        static void Press(int times, Keys key)
        {
            for (int i = 0; i < times; i++)
                Play.Press(key);
        }

        [Fact]
        public void StartReadsTheSavedSlotsAndTheirCardsShowThem()
        {
            Play.Run(() =>
            {
                try
                {
                    Restart();
                    // Restart sets both volumes back to 128 afterwards, so the 40 and 200 checked
                    // at the end can only come from slot 1's saved data.
                    Progress(1, 40, 200);
                    Title title = Restart();
                    GameProgress card = Card(title, 1);
                    Assert.False(card.NewSave);
                    Assert.Equal(1, card.TotalOrbsFound);
                    Assert.Equal(1, card.PercentComplete);
                    Assert.True(card.HasCollected(GameProgress.MajorItem.Gateway));
                    Assert.True(Card(title, 0).NewSave);
                    // Choosing slot 1 is what restores its volumes.
                    Play.Press(Keys.Right);
                    Play.Press(Keys.Enter);
                    Assert.NotNull(Play.Field(title, "mainmenu"));
                    Assert.Equal(40, Global.soundman.SoundVolume);
                    Assert.Equal(200, Global.soundman.MusicVolume);
                }
                finally { Fresh(); }
            });
        }

        [Fact]
        public void SlotsAreChosenByKeysOrMouseAndDeletedOnlyAfterYes()
        {
            Play.Run(() =>
            {
                try
                {
                    Restart();
                    Progress(1, 128, 128);
                    Progress(2, 128, 128);
                    Title title = Restart();
                    // Parks the released pointer in a corner so that it picks no card and only the
                    // keys choose.
                    Play.Mouse(new Vector2(5, 5), "mouseup 1");
                    Play.Press(Keys.Right);
                    Assert.Equal(1, GameProgress.SaveId);
                    // Back on a used slot asks before deleting it. Down moves to the other answer,
                    // and Enter on that closes the question with the slot kept; Back followed
                    // straight by Enter deletes it.
                    Play.Press(Keys.Back);
                    Assert.NotNull(Play.Field(Play.Field(title, "loadmenu"), "areyousure"));
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.Null(Play.Field(Play.Field(title, "loadmenu"), "areyousure"));
                    Assert.False(GameProgress.SaveGame.NewSave);
                    Play.Press(Keys.Back);
                    Play.Press(Keys.Enter);
                    Assert.True(Card(title, 1).NewSave);
                    // The deletion is written on the save thread; this waits so the next START
                    // reads it from the file.
                    Saved();

                    title = Restart();
                    Assert.True(Card(title, 1).NewSave);
                    Assert.False(Card(title, 2).NewSave);
                    // The third card sits 320 screen-scaled pixels right of the centre; the press
                    // and the release on separate frames make a click.
                    Vector2 third = Global.centreScreen + new Vector2(320 * Global.ScreenScaleF, 0);
                    Play.Mouse(third, "mousedown 1");
                    Play.Frame();
                    Play.Mouse(third, "mouseup 1");
                    Play.Frame();
                    Assert.Equal(2, GameProgress.SaveId);
                    Assert.NotNull(Play.Field(title, "mainmenu"));
                }
                finally { Play.Mouse(new Vector2(5, 5), "mouseup 1"); Fresh(); }
            });
        }

        [Fact]
        public void MainMenuOpensEachSubmenuAndStartsTheGame()
        {
            Play.Run(() =>
            {
                try
                {
                    Restart();
                    Progress(0, 128, 128);
                    Title title = Restart();
                    // Slot 0 holds progress, so Enter opens the main menu for it.
                    Play.Press(Keys.Enter);
                    MainMenu menu = (MainMenu)Play.Field(title, "mainmenu");
                    // The entries run Start, Options, Controls, Help, Unlock, Other games, Quit,
                    // and Escape keeps the cursor where it was, so each following Down reaches the
                    // next entry.
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.IsType<OptionsMenu>(Play.Field(menu, "submenu"));
                    Play.Press(Keys.Escape);
                    Assert.Null(Play.Field(menu, "submenu"));
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.IsType<ControlsMenu>(Play.Field(menu, "submenu"));
                    Assert.True(Input.keysused);  // the keyboard picture and its labels
                    Play.Press(Keys.Escape);
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    HelpMenu help = Assert.IsType<HelpMenu>(Play.Field(menu, "submenu"));
                    // Three presses stop at page 1, the second and last page.
                    Press(3, Keys.Right);
                    Assert.Equal(1, Play.Field(help, "page"));  // the gateway gun adds a second page
                    Play.Press(Keys.Escape);
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);  // Unlock full game: the store leaves it unpaid
                    Assert.Null(Play.Field(menu, "submenu"));
                    Assert.True(Guide.IsTrialMode);
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    OtherGamesMenu other = Assert.IsType<OtherGamesMenu>(Play.Field(menu, "submenu"));
                    // Six presses end on texid 4.
                    Press(6, Keys.Right);
                    Assert.Equal(4, Play.Field(other, "texid"));
                    Play.Press(Keys.Escape);
                    // Five presses from Other games return to Start.
                    Press(5, Keys.Up);
                    Play.Press(Keys.Enter);
                    Assert.IsType<GameScene>(Play.Scene);
                }
                finally { Fresh(); }
            });
        }

        [Fact]
        public void QuitInTheTrialShowsTheUpsellWhoseQuitEndsTheProgram()
        {
            Play.Run(() =>
            {
                try
                {
                    // Nothing is saved, so Enter on slot 0 opens the main menu for a new save.
                    Title title = Restart();
                    Play.Press(Keys.Enter);
                    // Six presses reach Quit, the seventh entry while in trial mode.
                    Press(6, Keys.Down);
                    Play.Press(Keys.Enter);
                    Upsell upsell = Assert.IsType<Upsell>(Play.Scene);
                    VideoPlayer video = (VideoPlayer)Play.Field(upsell, "player");
                    Assert.Same(ContentStore.upsellvideo, video.Video);
                    Assert.True(video.IsLooped);
                    Play.Press(Keys.Enter);  // Buy: the store leaves the game unpaid
                    Assert.Same(upsell, Play.Scene);
                    Play.Press(Keys.Escape);
                    Assert.NotNull(Play.Field(Assert.IsType<Title>(Play.Scene), "mainmenu"));
                    Press(6, Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.IsType<Upsell>(Play.Scene);
                    // Counted just before the quit, so only that press can raise it.
                    int exits = Exits();
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.Equal(exits + 1, Exits());
                }
                finally { Fresh(); }
            });
        }

        /// <summary>How often the program was told to end (MonoGame's platform counts it).</summary>
        static int Exits()
        {
            // The count sits in a private int field of the game's platform object, read through
            // reflection.
            return (int)Play.Field(Play.Field(Play.Game, "Platform"), "_isExiting");
        }

        [Fact]
        public void OptionsSetVolumesDifficultyAndTogglesAndASaveKeepsTheVolumes()
        {
            Play.Run(() =>
            {
                try
                {
                    Title title = Restart();
                    Play.Press(Keys.Enter);
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    // Twenty presses raise the sound volume from 128 into the range 140 to 160.
                    Play.Press(20, Keys.Right);
                    Assert.InRange(Global.soundman.SoundVolume, 140, 160);
                    // The music slider lies 60 pixels right of the centre and 50 scaled pixels
                    // above it.
                    Vector2 music = Global.centreScreen + new Vector2(60, -50 * Global.ScreenScaleF);
                    // Releasing 20 pixels to the left first moves the pointer onto the slider;
                    // holding button 3 there for 20 frames takes the music from 128 into the range
                    // 100 to 120.
                    Play.Mouse(music - new Vector2(20, 0), "mouseup 3");
                    Play.Mouse(music, "mousedown 3");
                    Play.Frame(20);
                    Play.Mouse(music, "mouseup 3");
                    Play.Frame();
                    Assert.InRange(Global.soundman.MusicVolume, 100, 120);
                    Play.Press(Keys.Down);
                    // Right on the difficulty sets 1 and the hard map, and Enter then switches
                    // back to the normal map.
                    Play.Press(Keys.Right);
                    Assert.Equal(1, GameProgress.SaveGame.difficulty);
                    Assert.Same(Global.map_hard, Global.Map);
                    Play.Press(Keys.Enter);
                    Assert.Same(Global.map_normal, Global.Map);
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.False(GameProgress.SaveGame.rumble);
                    Play.Press(Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.False(GameProgress.SaveGame.autosave);
                    // Read before the save because Restart puts 128 back; equality after slot 0 is
                    // chosen shows they came from the file.
                    byte sound = Global.soundman.SoundVolume, musicvolume = Global.soundman.MusicVolume;
                    GameProgress.Save(344);
                    Saved();

                    title = Restart();
                    Play.Press(Keys.Enter);
                    Assert.Equal(sound, Global.soundman.SoundVolume);
                    Assert.Equal(musicvolume, Global.soundman.MusicVolume);
                    Assert.False(GameProgress.SaveGame.autosave);
                }
                finally { Play.Mouse(new Vector2(5, 5), "mouseup 3"); Fresh(); }
            });
        }

        [Fact]
        public void SaveFileKeepsSlotsDeletionsAndACutShortFileGivesFreshSlots()
        {
            Play.Run(() =>
            {
                try
                {
                    Restart();
                    Progress(0, 10, 20);
                    Progress(2, 30, 40);
                    // DeleteSave changes only memory, so the Save call below is what writes the
                    // deletion.
                    GameProgress.DeleteSave(0);
                    GameProgress.SaveId = 0;
                    GameProgress.Save();  // a deletion is saved with no save point
                    Saved();
                    Title title = Restart();
                    // Slot 0 was deleted and slot 1 was never written.
                    Assert.True(Card(title, 0).NewSave);
                    Assert.True(Card(title, 1).NewSave);
                    GameProgress kept = Card(title, 2);
                    Assert.False(kept.NewSave);
                    Assert.Equal(30, kept.SoundVolume);
                    Assert.Equal(40, kept.MusicVolume);
                    Assert.Equal(344, kept.SavePointId);
                    Assert.Equal(1, kept.TotalOrbsFound);

                    Progress(0, 10, 20);
                    // The storage root named Gateways, then the container also named Gateways,
                    // then the file.
                    string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gateways", "Gateways", "Gateways.sav");
                    byte[] whole = File.ReadAllBytes(file);
                    // Dropping the last 100 bytes makes every slot come back new, so a short file
                    // is thrown away whole and the slots before the cut are not kept.
                    File.WriteAllBytes(file, whole[..(whole.Length - 100)]);
                    title = Restart();
                    for (int i = 0; i < 3; i++)
                        Assert.True(Card(title, i).NewSave);
                }
                finally { Fresh(); }
            });
        }

        [Fact]
        public void TrialModeAddsUnlockAndTheUpsellAndBuyingRemovesThem()
        {
            Play.Run(() =>
            {
                try
                {
                    Restart();
                    // Built while in trial mode, so its entries include the buy text.
                    MainMenu trial = new MainMenu();
                    Assert.Contains(TextMan.GetText("MENU_BUYGAME"), (string[])Play.Field(trial, "opttext"));
                    Guide.IsTrialMode = false;
                    // Update reads the trial flag again and drops the entry.
                    trial.Update();  // bought while the menu is open
                    Assert.DoesNotContain(TextMan.GetText("MENU_BUYGAME"), (string[])Play.Field(trial, "opttext"));

                    // Title(true) opens with its main menu already showing.
                    Title title = new Title(true);
                    Play.Scene = title;
                    // Six entries against seven in trial: the Unlock entry is gone.
                    Assert.Equal(6, ((string[])Play.Field(Play.Field(title, "mainmenu"), "opttext")).Length);
                    int exits = Exits();
                    // With Unlock gone, five presses reach Quit.
                    Press(5, Keys.Down);
                    Play.Press(Keys.Enter);
                    Assert.Equal(exits + 1, Exits());
                    Assert.Same(title, Play.Scene);  // no upsell screen in the full game
                }
                finally
                {
                    // Trial mode is turned back on, and both maps refresh their demo state to
                    // match it.
                    Guide.IsTrialMode = true;
                    Global.map_normal.UpdateDemoState();
                    Global.map_hard.UpdateDemoState();
                    Fresh();
                }
            });
        }
    }
}

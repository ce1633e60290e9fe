using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

// The game's static state and its one window allow one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gateways.Tests
{
    /// <summary>
    /// The one Game1 of the test run. It lives on a thread of its own, where its GL context is,
    /// and runs frame by frame. Keys are pressed by putting them in the list that MonoGame fills
    /// from SDL's key events; mouse buttons are pressed in the X server (xdotool).
    /// </summary>
    static class Play
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static List<Keys> keys { get { return (List<Keys>)typeof(Keyboard).GetField("_keys", Hidden).GetValue(null); } }
        static readonly MethodInfo runQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", Hidden);
        public static Game1 Game;
        /// <summary>The scene the game showed when loading had finished.</summary>
        public static IScene FirstScene;

        static Play()
        {
            new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
        }

        /// <summary>Runs the body on the game's thread, starting the game on first use.</summary>
        public static void Run(Action body)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { Start(); body(); }
                catch (Exception e) { error = e; }
                finally { keys?.Clear(); done.Set(); }
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        static void Start()
        {
            if (Game != null)
                return;
            // Saves go to a folder of this run; level files are read from the working directory.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "gateways-test-" + Environment.ProcessId));
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new Game1 { IsFixedTimeStep = false };
            Frame();
            for (int i = 0; i < 100000 && !(bool)Field("inited") && Field("fatalfail") == null; i++)
                Frame();
            FirstScene = Scene;
        }

        /// <summary>A private field of Game1, read to see what the game is doing.</summary>
        public static object Field(string name)
        {
            return Field(Game, name);
        }

        public static object Field(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
                if (type.GetField(name, Hidden) != null)
                    return type.GetField(name, Hidden).GetValue(owner);
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static IScene Scene
        {
            get { return (IScene)Field("scene"); }
            set { typeof(Game1).GetField("scene", Hidden).SetValue(Game, value); }
        }

        /// <summary>One Update and Draw of Game1, then the GPU work the loader thread waits for.</summary>
        public static void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Game.RunOneFrame();
                runQueued.Invoke(null, null);
                if (Field("fatalfail") != null)
                    throw new Exception("The game failed: " + Field(Field("fatalfail"), "e"));
            }
        }

        /// <summary>Holds the keys down for the given frames, then lets them go for a frame.</summary>
        public static void Press(int frames, params Keys[] held)
        {
            keys.AddRange(held);
            Frame(frames);
            keys.Clear();
            Frame();
        }

        public static void Press(params Keys[] held)
        {
            Press(1, held);
        }

        /// <summary>The title as the game shows it at start: no player, no storage device chosen.</summary>
        public static Title StartTitle()
        {
            Input.SetPlayer(null);
            Global.device = null;
            Global.usedevice = false;
            Title title = new Title(false);
            Scene = title;
            return title;
        }

        /// <summary>A new game in a fresh slot, once its story bubbles are read and no other has
        /// followed for 100 frames.</summary>
        public static void NewGame()
        {
            ChooseDevice();
            GameProgress.DeleteSave(GameProgress.SaveId);
            Input.SetPlayer(PlayerIndex.One);
            Scene = new GameScene();
            for (int i = 0, quiet = 0; i < 100 && quiet < 100; i++)
            {
                Frame(20);
                quiet = (bool)Field(Scene, "firstupdate") && Field(Scene, "thoughtbubble") == null ? quiet + 20 : 0;
                Dismiss();
            }
        }

        /// <summary>The storage device is chosen when START is pressed at the title; without one,
        /// a save waits for it and the next save waits for that one.</summary>
        public static void ChooseDevice()
        {
            if (Global.device == null)
            {
                StartTitle();
                Press(Keys.Enter);
                Frame(2);
            }
        }

        /// <summary>Story bubbles stop the world until they are read (Space).</summary>
        public static void Dismiss()
        {
            for (int i = 0; i < 20 && Field(Scene, "thoughtbubble") != null; i++)
                Press(Keys.Space);
        }

        /// <summary>Holds a key down, frame after frame, until the test holds or the frames run out.</summary>
        public static void Hold(Keys key, Func<bool> until, int frames = 200)
        {
            for (int i = 0; i < frames && !until(); i++)
            {
                Dismiss();
                keys.Add(key);
                Frame();
                keys.Clear();
            }
        }

        /// <summary>Puts the player's feet at a tile point; objects far from where the player was
        /// wake only after a wait that grows with that distance, so all are checked again at once.</summary>
        public static void Put(float x, float y)
        {
            Objects.player.SetPos(new Vector(x * 65536, y * 65536), 0x10000);
            Objects.UpdateAllInactiveObjects();
            Frame(3);
            Dismiss();
            Frame(2);
        }

        /// <summary>Turns the mouse wheel by notches (up is positive), where SDL's wheel events
        /// land, since frames run without SDL's event loop.</summary>
        public static void Wheel(int notches)
        {
            FieldInfo scroll = typeof(Microsoft.Xna.Framework.Input.Mouse).GetField("ScrollY", Hidden);
            scroll.SetValue(null, (int)scroll.GetValue(null) + notches * 120);
            Frame();
        }

        /// <summary>Moves the X pointer to a point of the game's window and presses or lets go
        /// of a mouse button there, then pumps SDL's events: frames run without SDL's event loop,
        /// and SDL reads the X pointer again only once it has seen the pointer's events.</summary>
        public static void Mouse(Vector2 pos, string action)
        {
            Rectangle window = Game.Window.ClientBounds;
            Process.Start("xdotool", $"mousemove {window.X + (int)pos.X} {window.Y + (int)pos.Y} {action}").WaitForExit();
            Thread.Sleep(50);
            ((Delegate)typeof(Game).Assembly.GetType("Sdl").GetField("PumpEvents").GetValue(null)).DynamicInvoke();
        }
    }
}

/*
 * Maps game actions to gamepad, keyboard and mouse input for one selected player. Update must run
 * once per frame: it copies the current pad, keyboard and mouse states into the previous ones and
 * then reads fresh states, so ButtonHit and the mouse helpers can find presses and releases by
 * comparing the two. Each Button is checked first against fixed pad bindings and then against
 * keys, which come from keymap.txt for nine actions (loaded once in the static constructor) and
 * from built-in bindings otherwise. The device that last gave input is tracked in keysused, and
 * pad states can come from InputRecord playback instead of the hardware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace Gateways
{
    static class Input
    {
        /// <summary>
        /// Abstract actions that callers query through ButtonHit. Their integer values index
        /// keymapping, so the order matters for that array.
        /// </summary>
        public enum Button
        {
            Left,
            Right,
            Jump,
            Interact,
            UseMirror,
            UseTorch,
            Pause,
            GateLeft,
            GateRight,
            CancelGateways,
            GateSelectPrev,
            GateSelectNext,
            AimView,
            GateSelectNormal,
            GateSelectScale,
            GateSelectTime,
            GateSelectRotate,
            Map,
            MapUp,
            MapDown,
            MapLeft,
            MapRight,
            MapZoomIn,
            MapZoomOut,
            CentreMap,
            MenuUp,
            MenuDown,
            MenuLeft,
            MenuRight,
            MenuSelect,
            MenuBack,
            MenuDelete,

            FullScreen,
            /// <summary>
            /// Not a real action; its value is the number of actions before it and sizes
            /// keymapping.
            /// </summary>
            EndButton
        };
        #region class fields
        /// <summary>
        /// One entry per Button. An entry filled by SetMapping always holds at least one key.
        /// Entries left null make IsKeyPressed fall back to its built-in switch.
        /// </summary>
        static List<Keys>[] keymapping;
        

        /// <summary>
        /// Null means no player is chosen; Update then keeps the states frozen, so no button edges
        /// are seen.
        /// </summary>
        public static PlayerIndex? player = null;

        // Is the game (that is, the window for the game) active or not. 
        // Should be set in the App
        public static bool appactive = false;
        // Set when keyboard or mouse input was used last, cleared when the pad is used.
        public static bool keysused = false;

        // previous input
        static GamePadState prevpad;
        static KeyboardState prevkeys;
        static MouseState prevmouse;
        
        // current input
        static GamePadState currentpad;
        static KeyboardState currentkeys;
        static MouseState currentmouse;

        /// <summary>
        /// Counts down one per Update while above zero; vibration is switched off when it reaches
        /// zero.
        /// </summary>
        static int rumbletimer = 0;
        #endregion

        /// <summary>
        /// Reads keymap.txt line by line, then binds the nine remappable actions, each with its own
        /// defaults. Actions not bound here, such as Pause or the menu actions, keep a null entry
        /// and use the built-in keys.
        /// </summary>
        static Input()
        {
            // Any failure reading keymap.txt (missing file, I/O error) is swallowed, leaving the
            // list empty so every button falls back to its defaults.
            List<string> mapping = new List<string>();
            try
            {
                using (StreamReader mapreader = new StreamReader("keymap.txt"))
                    while (!mapreader.EndOfStream)
                        mapping.Add(mapreader.ReadLine());
            }
            catch (Exception) { }
            // Must be allocated before the SetMapping calls, which write into it by index.
            keymapping = new List<Keys>[(int)Button.EndButton];
            SetMapping(Button.Left, mapping, "Left", Keys.A);
            SetMapping(Button.Right, mapping, "Right", Keys.D);
            SetMapping(Button.Jump, mapping, "Jump", Keys.W, Keys.Space);
            SetMapping(Button.Interact, mapping, "Interact", Keys.S);
            SetMapping(Button.UseMirror, mapping, "Mirror", Keys.Q);
            SetMapping(Button.UseTorch, mapping, "Torch", Keys.E);
            SetMapping(Button.CancelGateways, mapping, "CancelGateways", Keys.C);
            SetMapping(Button.AimView, mapping, "LookAim", Keys.R);
            SetMapping(Button.Map, mapping, "Map", Keys.M);
        }
        /// <summary>
        /// Uses the first line that contains name before a '-' and yields at least one recognised
        /// key. For example "Jump-W|Space" splits into "Jump" and "W|Space", then into Keys.W and
        /// Keys.Space. If a matching line gives no valid key, the search goes on to later lines. If
        /// nothing matches, the params defaults are used.
        /// </summary>
        static void SetMapping(Button button, List<string> mappinglines, string name, params Keys[] def)
        {
            for (int i = 0; i < mappinglines.Count; i++)
            {
                string[] split = mappinglines[i].Split('-');
                // The name test is substring containment, not equality, and lines without a '-'
                // are skipped.
                if (split.Length >= 2 && split[0].Contains(name))
                {
                    string[] keys = split[1].Split('|');
                    // A fresh list each time, so a matching line with no valid keys cannot leave
                    // keys from an earlier line behind.
                    keymapping[(int)button] = new List<Keys>();
                    for (int k = 0; k < keys.Length; k++)
                    {
                        Keys key = KeyNameToKey(keys[k].Trim());
                        if (key != Keys.None)
                            keymapping[(int)button].Add(key);
                    }
                    if (keymapping[(int)button].Count > 0)
                        return;
                }
            }
            // if it couldn't set then used default
            keymapping[(int)button] = new List<Keys>(def);
        }
        /// <summary>
        /// Finds a key by comparing the name with the enum names of values 1 to 254. It also
        /// accepts the name without its "Oem" prefix, so "Minus" finds Keys.OemMinus. Unknown names
        /// give Keys.None, which SetMapping discards.
        /// </summary>
        static Keys KeyNameToKey(string name)
        {
            for (int i = 1; i < 255; i++)
            {
                string keyname = ((Keys)i).ToString();
                if (keyname == name || keyname == "Oem" + name)
                    return (Keys)i; 
            }
            return Keys.None;
        }
        #region Players

        public static void SetPlayer(PlayerIndex? index)
        {
            player = index;
        }

        /// <summary>
        /// True when any signed-in gamer profile is attached to the given controller index.
        /// </summary>
        public static bool PlayerSignedIn(PlayerIndex index)
        {
            SignedInGamerCollection players = Gamer.SignedInGamers;
            foreach (SignedInGamer s in players)
            {
                if (s.PlayerIndex == index)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the signed-in profile for the current player, or null if none matches, including
        /// when player is null.
        /// </summary>
        public static SignedInGamer GetGamer()
        {
            SignedInGamerCollection players = Gamer.SignedInGamers;
            foreach (SignedInGamer s in players)
            {
                if (s.PlayerIndex == player)
                    return s;
            }
            return null;
        }


        /// <summary>
        /// Call once per frame before querying buttons.
        /// </summary>
        public static void Update()
        {
            // The previous states are copied even when the reads below are skipped. So when the
            // player is null or the window is inactive, current equals previous and every edge
            // test returns false.
            prevpad = currentpad;
            prevkeys = currentkeys;
            prevmouse = currentmouse;
            
            if (player == null)
                return;

            // Ends a rumble started by SetRumble after its count of updates.
            if (rumbletimer > 0)
                if (--rumbletimer == 0)
                    GamePad.SetVibration((PlayerIndex)player, 0, 0);

            // During playback only the pad state is replaced. Keyboard and mouse are not read, so
            // after the copy above they produce no edges.
            if (InputRecord.Playback)
                currentpad = InputRecord.GetPad();
            else if (appactive)
            {
                // No dead zone is applied, so raw stick values reach the threshold tests in
                // IsPadButtonPressed.
                currentpad = GamePad.GetState((PlayerIndex)player, GamePadDeadZone.None);
                currentkeys = Keyboard.GetState();
                currentmouse = Mouse.GetState();
                // MouseMoved compares whole mouse states, so a click or wheel turn also marks
                // keyboard and mouse as the last used device.
                if (MouseMoved)
                    keysused = true;
            }
            // Whether the pad state was read live or played back, it is passed to InputRecord each
            // update.
            InputRecord.Update(currentpad);
        }
        #endregion

        #region Start and A
        /// <summary>
        /// Polls controllers One to Four directly, without using the stored states, and returns the
        /// first one holding Start or A. Keyboard Enter counts as player One.
        /// </summary>
        public static PlayerIndex? AnyonePressedStart()
        {
            // check all players connected, whether they are trying to join
            for (int i = 0; i <= (int)PlayerIndex.Four; ++i)
            {
                PlayerIndex player = (PlayerIndex)i;
                GamePadState gamePadState = GamePad.GetState(player);
                if (gamePadState.Buttons.Start == ButtonState.Pressed ||
                    gamePadState.Buttons.A == ButtonState.Pressed)
                    return player;
            }
            // The keyboard's Enter presses START for the first player.
            if (IsPressed(new GamePadState(), Keyboard.GetState(), Mouse.GetState(), Button.MenuSelect))
                return PlayerIndex.One;
            return null;
        }
        #endregion
        #region Rumble Effect

        // rumble the controller plugged in
        // time parameter = how many updates the rumble lasts for.
        public static void SetRumble(float amount, int time)
        {
            // Skipped when no player is chosen, when keyboard or mouse was used last, or when
            // rumble is turned off in the save settings.
            if (player != null && !Input.keysused && GameProgress.SaveGame.rumble)
            {
                GamePad.SetVibration((PlayerIndex)player, amount, amount);
                // With time 30 the pad vibrates until the 30th Update after this call.
                rumbletimer = time;
            }
        }
        #endregion

        #region Trigger
        // left true for left trigger, false for right trigger
        // current true for current state, false for prev state
        public static float Trigger(bool left, bool current)
        {
            if (current)
            {
                if (left)
                    return currentpad.Triggers.Left;
                else
                    return currentpad.Triggers.Right;
            }
            if (left)
                return prevpad.Triggers.Left;
            return prevpad.Triggers.Right;
        }
        #endregion

        #region Mouse X and Y
        public static Vector2 MousePos { get { return new Vector2(currentmouse.X, currentmouse.Y); } }
        /// <summary>
        /// True when any field of the mouse state changed since the previous update, not only the
        /// position.
        /// </summary>
        public static bool MouseMoved { get { return (currentmouse != prevmouse); } }
        #endregion

        #region Mouse button clicked
        /// <summary>
        /// With edge set, returns true only on the update where the button goes down: a button
        /// already held in the previous state gives false. Without edge, it reports whether the
        /// button is held.
        /// </summary>
        public static bool MouseButtonClick(bool left = true, bool edge = true)
        {
            if (edge) 
            {
                if (left)
                {
                    if (prevmouse.LeftButton == ButtonState.Pressed)
                        return false;
                }
                else
                    if (prevmouse.RightButton == ButtonState.Pressed)
                        return false;
            }
            if (left)
                return (currentmouse.LeftButton == ButtonState.Pressed);
            return (currentmouse.RightButton == ButtonState.Pressed);
        }
        #endregion

        #region MouseDiff
        /// <summary>
        /// Cursor movement in pixels since the previous Update, for example from (100,50) to
        /// (103,48) gives (3,-2).
        /// </summary>
        public static Vector2 MouseDiff { get { return new Vector2(currentmouse.X - prevmouse.X, currentmouse.Y - prevmouse.Y);  } }
        #endregion

        #region thumbstick
        public static Vector2 Thumbstick(bool left)
        {
            if (left)
                return currentpad.ThumbSticks.Left;
            return currentpad.ThumbSticks.Right;
        }
        #endregion

        #region hitbutton
        /// <summary>
        /// With edge set: down is true only on the first update the action is pressed, and up (down
        /// false) only on the first update it is released. Without edge it simply reports held or
        /// not held.
        /// </summary>
        public static bool ButtonHit(Button button, bool down = true, bool edge = true)
        {
            if (edge)
            {
                if (down)
                    return (!(IsPressed(prevpad, prevkeys, prevmouse, button)) && IsPressed(currentpad, currentkeys, currentmouse, button));
                return ((IsPressed(prevpad, prevkeys, prevmouse, button)) && !IsPressed(currentpad, currentkeys, currentmouse, button));
            }
            if (down)
                return IsPressed(currentpad, currentkeys, currentmouse, button);
            return (!IsPressed(currentpad, currentkeys, currentmouse, button));
        }
        /// <summary>
        /// The pad is tested before the keys, so when both are active the pad wins and keysused
        /// becomes false. keysused is left alone during playback so recorded input does not change
        /// the device choice.
        /// </summary>
        static bool IsPressed(GamePadState pad, KeyboardState keys, MouseState mouse, Button button)
        {
            if (IsPadButtonPressed(pad, button))
            {
                if (!InputRecord.Playback)
                    keysused = false;
                return true;
            }
            if (IsKeyPressed(keys, mouse, button))
            {
                if (!InputRecord.Playback)
                    keysused = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stick directions count past half deflection and triggers past 0.7. Several actions share
        /// a control, for example A serves Jump and MenuSelect, and the left stick click serves
        /// AimView and CentreMap.
        /// </summary>
        static bool IsPadButtonPressed(GamePadState pad, Button button)
        {
            switch (button)
            {
                case Button.Left:
                    return (pad.ThumbSticks.Left.X < -0.5f);
                case Button.Right:
                    return (pad.ThumbSticks.Left.X > 0.5f);
                case Button.Jump:
                    return (pad.Buttons.A == ButtonState.Pressed);
                case Button.Interact:
                    return (pad.Buttons.X == ButtonState.Pressed);
                case Button.UseMirror:
                    return (pad.Buttons.LeftShoulder == ButtonState.Pressed);
                case Button.UseTorch:
                    return (pad.Buttons.RightShoulder == ButtonState.Pressed);
                case Button.Pause:
                    return (pad.Buttons.Start == ButtonState.Pressed);
                case Button.GateLeft:
                    return (pad.Triggers.Left > 0.7f);
                case Button.GateRight:
                    return (pad.Triggers.Right > 0.7f);
                case Button.CancelGateways:
                    return (pad.Buttons.B == ButtonState.Pressed);
                case Button.GateSelectPrev:
                    return (pad.DPad.Left == ButtonState.Pressed);
                case Button.GateSelectNext:
                    return (pad.DPad.Right == ButtonState.Pressed);
                case Button.AimView:
                    return (pad.Buttons.LeftStick == ButtonState.Pressed);
                case Button.Map:
                    return (pad.Buttons.Back == ButtonState.Pressed);
                case Button.MapUp:
                    return (pad.ThumbSticks.Left.Y > 0.5f || pad.DPad.Up == ButtonState.Pressed);
                case Button.MapDown:
                    return (pad.ThumbSticks.Left.Y < -0.5f || pad.DPad.Down == ButtonState.Pressed);
                case Button.MapLeft:
                    return (pad.ThumbSticks.Left.X < -0.5f || pad.DPad.Left == ButtonState.Pressed);
                case Button.MapRight:
                    return (pad.ThumbSticks.Left.X > 0.5f || pad.DPad.Right == ButtonState.Pressed);
                case Button.CentreMap:
                    return (pad.Buttons.LeftStick == ButtonState.Pressed);
                case Button.MenuUp:
                    return (pad.ThumbSticks.Left.Y > 0.5f || pad.DPad.Up == ButtonState.Pressed);
                case Button.MenuDown:
                    return (pad.ThumbSticks.Left.Y < -0.5f || pad.DPad.Down == ButtonState.Pressed);
                case Button.MenuLeft:
                    return (pad.ThumbSticks.Left.X < -0.5f || pad.DPad.Left == ButtonState.Pressed);
                case Button.MenuRight:
                    return (pad.ThumbSticks.Left.X > 0.5f || pad.DPad.Right == ButtonState.Pressed);
                case Button.MenuSelect:
                    return (pad.Buttons.A == ButtonState.Pressed);
                case Button.MenuBack:
                    return (pad.Buttons.B == ButtonState.Pressed);
                case Button.MenuDelete:
                    return (pad.Buttons.Y == ButtonState.Pressed);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A non-null keymapping entry replaces the switch completely for that action, so those
        /// actions never use the mouse.
        /// </summary>
        static bool IsKeyPressed(KeyboardState keys, MouseState mouse, Button button)
        {
            if (keymapping[(int)button] != null)
            {
                for (int i = 0; i < keymapping[(int)button].Count; i++)
                    if (keys.IsKeyDown(keymapping[(int)button][i]))
                        return true;
                return false;
            }
            switch (button)
            {
                case Button.Pause:
                    return (keys.IsKeyDown(Keys.Escape));
                case Button.GateLeft:
                    return (mouse.LeftButton == ButtonState.Pressed);
                case Button.GateRight:
                    return (mouse.RightButton == ButtonState.Pressed);
                case Button.GateSelectPrev:
                    // Wheel actions compare the given state with the stored previous mouse state,
                    // so a wheel turn counts for the single update in which it happened.
                    return (mouse.ScrollWheelValue > prevmouse.ScrollWheelValue);
                case Button.GateSelectNext:
                    return (mouse.ScrollWheelValue < prevmouse.ScrollWheelValue);
                case Button.GateSelectNormal:
                    return (keys.IsKeyDown(Keys.D1));
                case Button.GateSelectScale:
                    return (keys.IsKeyDown(Keys.D2));
                case Button.GateSelectTime:
                    return (keys.IsKeyDown(Keys.D3));
                case Button.GateSelectRotate:
                    return (keys.IsKeyDown(Keys.D4));
                case Button.MapUp:
                    return (keys.IsKeyDown(Keys.Up) || keys.IsKeyDown(Keys.W));
                case Button.MapDown:
                    return (keys.IsKeyDown(Keys.Down) || keys.IsKeyDown(Keys.S));
                case Button.MapLeft:
                    return (keys.IsKeyDown(Keys.Left) || keys.IsKeyDown(Keys.A));
                case Button.MapRight:
                    return (keys.IsKeyDown(Keys.Right) || keys.IsKeyDown(Keys.D));
                case Button.CentreMap:
                    return (keys.IsKeyDown(Keys.Space));
                case Button.MapZoomIn:
                    return (mouse.ScrollWheelValue > prevmouse.ScrollWheelValue);
                case Button.MapZoomOut:
                    return (mouse.ScrollWheelValue < prevmouse.ScrollWheelValue);
                case Button.MenuUp:
                    return (keys.IsKeyDown(Keys.Up));
                case Button.MenuDown:
                    return (keys.IsKeyDown(Keys.Down));
                case Button.MenuLeft:
                    return (keys.IsKeyDown(Keys.Left));
                case Button.MenuRight:
                    return (keys.IsKeyDown(Keys.Right));
                case Button.MenuSelect:
                    return (keys.IsKeyDown(Keys.Enter));
                case Button.MenuBack:
                    return (keys.IsKeyDown(Keys.Escape));
                case Button.MenuDelete:
                    return (keys.IsKeyDown(Keys.Back));
                case Button.FullScreen:
                    // Alt+Enter. Enter alone also matches MenuSelect, so both can report pressed
                    // on the same update.
                    return ((keys.IsKeyDown(Keys.LeftAlt) || keys.IsKeyDown(Keys.RightAlt))
                              && keys.IsKeyDown(Keys.Enter));
                default:
                    return false;
            }
        }
        #endregion

    }
}

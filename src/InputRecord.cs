/*
 * Records gamepad input to a file and plays it back, using run-length encoding so that a held
 * state costs one entry. Each run is stored as the state, which is both thumbsticks as four
 * floats, both triggers as two floats and an int button mask, followed by an int frame count.
 * Recording needs StartRecording, then one Update per frame, then StopRecording to flush the final
 * run. Playback needs PlayRecording, which reads the first run, then one GetPad per frame. Both
 * modes share the stream, padcount and prevpad fields.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Gateways
{
    static class InputRecord
    {
        private static FileStream stream;
        private static BinaryWriter writer = null;
        private static BinaryReader reader = null;
        /// <summary>
        /// While recording, this counts the frames the current run has lasted. During playback it
        /// counts how many more GetPad calls return the current state.
        /// </summary>
        private static int padcount = 0;
        private static bool paused = false;
        /// <summary>
        /// Holds the state of the current run. It is null at the start of a recording, until the
        /// first Update.
        /// </summary>
        private static GamePadState? prevpad = null;

        /// <summary>
        /// Bit values for the int written by WriteState. For example, A together with DPad_Up is
        /// stored as 0x41, which is 65.
        /// </summary>
        private enum PadButtons
        {
            None = 0,
            A       = 0x1,
            B       = 0x2,
            X       = 0x4,
            Y       = 0x8,
            LB      = 0x10,
            RB      = 0x20,
            DPad_Up = 0x40,
            DPad_Down = 0x80,
            DPad_Left = 0x100,
            DPad_Right = 0x200
        }

        public static bool Recording
        {
            get
            {
                return writer != null;
            }
        }

        public static bool Playback
        {
            get
            {
                return reader != null;
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file. Clearing prevpad makes the first Update
        /// start a fresh run.
        /// </summary>
        public static void StartRecording(string filename)
        {
            stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Write);
            writer = new BinaryWriter(stream);
            prevpad = null;
        }

        public static void StopRecording()
        {
            if (writer != null)
            {
                // The last run is only held in memory until now, so it must be flushed here. If
                // Update was never called, there is no run to write.
                if (prevpad != null)
                {
                    WriteState(prevpad.Value);
                    writer.Write(padcount);
                }
                writer.Close();
                stream.Close();
                writer = null;
                stream = null;
            }
        }

        public static void PlayRecording(string filename)
        {
            // When difficulty is 0 and a file with "n" appended exists, that file is played
            // instead.
            if (GameProgress.SaveGame.difficulty == 0 && System.IO.File.Exists(filename + "n"))
                filename = filename + "n";
            stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            reader = new BinaryReader(stream);
            // The first run is loaded here, so the first GetPad returns it without reading again.
            prevpad = ReadState();
            padcount = reader.ReadInt32();
        }

        public static bool Paused
        {
            get
            {
                return paused;
            }
            set
            {
                paused = value;
            }
        }

        /// <summary>
        /// Does nothing unless recording. A run is written only when the state changes. For
        /// example, for frames A, A, B, the B frame writes A with count 2, and B stays pending with
        /// count 1 until the next change or StopRecording.
        /// </summary>
        public static void Update(GamePadState padstate)
        {
            if (writer != null)
            {
                if (prevpad == null)
                {
                    prevpad = padstate;
                    padcount = 1;
                }
                else
                {
                    // EqualPads also compares buttons that WriteState does not encode, such as
                    // Start or Back. A change in one of those ends the run, and the next run is
                    // written with identical data.
                    if (EqualPads(prevpad.Value, padstate))
                        padcount++;
                    else
                    {
                        WriteState(prevpad.Value);
                        writer.Write(padcount);
                        prevpad = padstate;
                        padcount = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Only meant for playback. It serves the current state until its count runs out, then
        /// reads the next run.
        /// </summary>
        public static GamePadState GetPad()
        {
            // A paused recording returns a default state, with sticks centred and everything
            // released. The run counter is left untouched, so playback resumes where it stopped.
            if (paused)
                return new GamePadState();
            // now for the reader
            if (padcount == 0)  // time to read a new pad
            {
                // At the end of the stream the reader closes and Playback turns false. prevpad is
                // kept, so the last recorded state is what gets returned.
                if (stream.Position == stream.Length)
                {
                    // end of stream
                    reader.Close();
                    stream.Close();
                    reader = null;
                    stream = null;
                }
                else
                {
                    prevpad = ReadState();
                    padcount = reader.ReadInt32();
                }
            }
            padcount--;
            return prevpad.Value;
        }

        private static bool EqualPads(GamePadState s0, GamePadState s1)
        {
            if (s0.ThumbSticks.Left != s1.ThumbSticks.Left)
                return false;
            if (s0.ThumbSticks.Right != s1.ThumbSticks.Right)
                return false;
            if (s0.Triggers.Left != s1.Triggers.Left)
                return false;
            if (s0.Triggers.Right != s1.Triggers.Right)
                return false;
            if (s0.Buttons != s1.Buttons)
                return false;
            if (s0.DPad != s1.DPad)
                return false;
            return true;
        }

        private static void WriteState(GamePadState padstate)
        {
            PadButtons buttons = PadButtons.None;
            WriteVector2(padstate.ThumbSticks.Left);
            WriteVector2(padstate.ThumbSticks.Right);
            writer.Write(padstate.Triggers.Left);
            writer.Write(padstate.Triggers.Right);
            // I'm just going to use the lowest bits of an int to encode the buttons
            if (padstate.Buttons.A == ButtonState.Pressed)
                buttons |= PadButtons.A;
            if (padstate.Buttons.B == ButtonState.Pressed)
                buttons |= PadButtons.B;
            if (padstate.Buttons.X == ButtonState.Pressed)
                buttons |= PadButtons.X;
            if (padstate.Buttons.Y == ButtonState.Pressed)
                buttons |= PadButtons.Y;
            if (padstate.Buttons.LeftShoulder == ButtonState.Pressed)
                buttons |= PadButtons.LB;
            if (padstate.Buttons.RightShoulder == ButtonState.Pressed)
                buttons |= PadButtons.RB;
            if (padstate.DPad.Up == ButtonState.Pressed)
                buttons |= PadButtons.DPad_Up;
            if (padstate.DPad.Down == ButtonState.Pressed)
                buttons |= PadButtons.DPad_Down;
            if (padstate.DPad.Left == ButtonState.Pressed)
                buttons |= PadButtons.DPad_Left;
            if (padstate.DPad.Right == ButtonState.Pressed)
                buttons |= PadButtons.DPad_Right;
            writer.Write((int)buttons);
        }

        private static GamePadState ReadState()
        {
            // C# evaluates arguments left to right, so the left stick is read before the right
            // stick, and the left trigger before the right. This matches the order WriteState
            // writes them.
            GamePadThumbSticks sticks = new GamePadThumbSticks(ReadVector2(), ReadVector2());
            GamePadTriggers triggers = new GamePadTriggers(reader.ReadSingle(), reader.ReadSingle());
            PadButtons buttons = (PadButtons)reader.ReadInt32();
            Buttons pressed = 0;
            if ((buttons & PadButtons.A) != 0)
                pressed |= Buttons.A;
            if ((buttons & PadButtons.B) != 0)
                pressed |= Buttons.B;
            if ((buttons & PadButtons.X) != 0)
                pressed |= Buttons.X;
            if ((buttons & PadButtons.Y) != 0)
                pressed |= Buttons.Y;
            if ((buttons & PadButtons.LB) != 0)
                pressed |= Buttons.LeftShoulder;
            if ((buttons & PadButtons.RB) != 0)
                pressed |= Buttons.RightShoulder;
            // Only the face and shoulder buttons go into GamePadButtons. The DPad bits are decoded
            // separately below into a GamePadDPad.
            GamePadButtons gpb = new GamePadButtons(pressed);
            ButtonState bu = ButtonState.Released;
            ButtonState bd = ButtonState.Released;
            ButtonState bl = ButtonState.Released;
            ButtonState br = ButtonState.Released;
            if ((buttons & PadButtons.DPad_Up) != 0)
                bu = ButtonState.Pressed;
            if ((buttons & PadButtons.DPad_Down) != 0)
                bd = ButtonState.Pressed;
            if ((buttons & PadButtons.DPad_Left) != 0)
                bl = ButtonState.Pressed;
            if ((buttons & PadButtons.DPad_Right) != 0)
                br = ButtonState.Pressed;
            GamePadDPad gpd = new GamePadDPad(bu, bd, bl, br);
            return new GamePadState(sticks, triggers, gpb, gpd);
        }

        private static void WriteVector2(Vector2 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
        }

        private static Vector2 ReadVector2()
        {
            return new Vector2(reader.ReadSingle(), reader.ReadSingle());
        }
    }
}

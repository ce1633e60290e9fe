/*
 * Shows an on-screen bar that slides in from above the screen to show the span between the two
 * time-travel gates. A setter on Active starts the slide in or the exit, and Update eases the bar
 * toward the target for the current state while moving from one state to the next. Render draws
 * the full time-slip range as a black backing bar, then the current gate span over it with a
 * moving marker. The gate times are sampled only while the bar is sliding in, so they stay frozen
 * while it leaves.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
    static class TimeBar
    {
        /// <summary>
        /// Goes in order PopDown, then PushDown, then FlyOff, then OffScreen. Only setting Active
        /// starts PopDown or PushDown.
        /// </summary>
        enum State
        {
            OffScreen,
            PopDown,
            PushDown,
            FlyOff
        }

        /// <summary>
        /// Gate span that fills half the texture width. For example, a span of 450 fills a quarter
        /// of it.
        /// </summary>
        public const int MAX_TIME = 15 * 60;

        public static float RestPos { get { return 128 * Global.ScreenScaleF; } }

        /// <summary>
        /// Span last drawn for the main bar, kept between frames so it stays put while the bar
        /// exits.
        /// </summary>
        static int t0, t1;

        static State state = State.OffScreen;
        static float ypos;
        static int counter;

        /// <summary>
        /// Opacity of the backing bar. Activation resets it to 1.
        /// </summary>
        static float backalpha;

        public static bool Active
        {
            set
            {
                if (value)
                {
                    state = State.PopDown;
                    ypos = -RestPos;
                    backalpha = 1.0f;
                }
                else
                {
                    state = State.PushDown;
                    // PushDown ends after 12 updates even if the 16-pixel dip has not settled.
                    counter = 12;
                }
            }
        }

        public static void Update()
        {
            float target = ypos;

            if (state == State.PopDown)
                target = RestPos;
            if (state == State.PushDown)
                target = RestPos + 16;
            if (state == State.FlyOff)
                target = -RestPos;

            // Each update covers an eighth of the remaining distance, giving an eased slide.
            ypos += (target - ypos) / 8;

            bool metpos = Math.Abs(target - ypos) < 0.1f;

            if (counter > 0 && --counter == 0)
                metpos = true;

            if(Gateway.GetOtherTime().HasValue)
            {
                // Falls from 1 to 0 in 20 updates once a second time exists.
                backalpha -= 0.05f;
                if (backalpha < 0)
                    backalpha = 0;
            }

            // FlyOff is tested before PushDown, so a bar that has just switched to FlyOff is not
            // sent straight to OffScreen in the same update.
            if (metpos)
            {
                if (state == State.FlyOff)
                    state = State.OffScreen;
                if (state == State.PushDown)
                    state = State.FlyOff;
            }
        }

        public static void Render(SpriteBatch batch)
        {
            if (state == State.OffScreen)
                return;

            if(state == State.PopDown)
            {
                Gateway p = Gateway.list[(int)GateSelector.Type.TimeTravel];
                // Nothing is drawn until the first gate exists.
                if (p.gates[0] == null)
                    return;
                t0 = p.gates[0].Time.Value;
                t1 = Global.gametime;
                // Without a second gate, the span grows with the current game time.
                if (p.gates[1] != null)
                    t1 = p.gates[1].Time.Value;
            }

            RenderBar(batch, 0, GameProgress.SaveGame.TimeSlipLength, false);
            RenderBar(batch, t0, t1, true);
        }

        private static void RenderBar(SpriteBatch batch, int t0, int t1, bool main)
        {
            Texture2D tex = ContentStore.HUD.timebar;

            Color c = Color.White;
            if (!main)
                c = new Color(0, 0, 0, backalpha);

            Rectangle source;
            Vector2 pos;

            int time = (t1 - t0);
            // For example, with a 512-pixel-wide texture and a span of 450, the length is 256 *
            // 450 / 900 = 128 pixels on each side of centre.
            float length = (float)(tex.Width / 2) * (time) / MAX_TIME;

            // The top half of the texture forms the left arm, which ends at the screen centre.
            source = new Rectangle(0, 0, (int)length, tex.Height / 2);
            pos = new Vector2(Global.screenWidth / 2 + 1 - length, ypos);
            batch.Draw(tex, pos, source, c);

            // The bottom half, taken from its right end, forms the right arm. It starts at the
            // centre, shifted by the fractional part of the length so both arms move together.
            source = new Rectangle(tex.Width - (int)length, tex.Height / 2, (int)length, tex.Height / 2);
            pos = new Vector2(Global.screenWidth / 2 - 1 + (length - (int)length), ypos);
            batch.Draw(tex, pos, source, c);

            if (main)
            {
                // The marker sits at the centre at t1 and reaches the end of the right arm at t1 +
                // (t1 - t0).
                int rightside = (tex.Width / 2) * (Global.gametime - t1) / MAX_TIME;
                pos = new Vector2(Global.screenWidth / 2 + rightside, ypos + tex.Height / 4);

                float scale = 1;
                // The marker grows over the first 64 ticks after t0 and shrinks over the 64 ticks
                // before it reaches the arm's end. For example, 32 ticks after t0 the scale is 1 -
                // 32/64 = 0.5.
                if (Global.gametime < t0 + 64)
                    scale = 1 - (float)(t0 + 64 - Global.gametime) / 64;
                if (Global.gametime > t1 + (t1 - t0) - 64)
                    scale = 1 - (float)(Global.gametime - (t1 + (t1 - t0) - 64)) / 64;

                GameTex timebarmark = ContentStore.HUD.timebarmark[0];
                timebarmark.Draw(batch, pos, c, 0, timebarmark.Centre, scale, SpriteEffects.None, 0);
            }
        }
    }
}

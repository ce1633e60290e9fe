/*
 * Tracks when a pickable object was first taken on the game timeline, and draws it only at times
 * before that. The orb adds a four-layer spinning glow, an animated core and a HUD counter that
 * wobbles, flashes and warns. Collected keeps the earliest collection time, removes the object
 * from the save game on its first collection, and hands off to HasBeenCollected, where the orb
 * raises the saved count and starts the HUD effects. StaticUpdate must run once per tick to
 * advance the shared HUD state that RenderHUD reads. Update deletes a collected object whenever
 * time travel is not active.
 */
using System;

namespace Gateways
{
    abstract class Collectable : GameObject
    {
        /// <summary>
        /// Null until collected; afterwards the earliest game time at which it was collected.
        /// </summary>
        protected int? collecttime;

        public int? CollectTime { get { return collecttime; } }

        public Collectable(System.IO.BinaryReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// A later collection time changes nothing, while an earlier one replaces the stored time
        /// and is reported as a recollect. Example: collected at 200, then at 150, calls
        /// HasBeenCollected(150, true) and stores 150; a further call at 180 is ignored.
        /// </summary>
        public void Collected(int time)
        {
            // Only the first collection removes the object from the save game, so a recollect at
            // an earlier time does not remove it again.
            if (collecttime == null)
                GameProgress.SaveGame.DeleteObject(id);
            if (collecttime == null || collecttime > time)
            {
                // The recollect flag has to be worked out before collecttime is overwritten on the
                // next line.
                HasBeenCollected(time, collecttime != null);
                collecttime = time;
            }
        }

        public override UpdateAction Update()
        {
            // While time travel is active the object is kept so an earlier time can still draw it;
            // otherwise a collected object is removed.
            if (collecttime != null && !Gateway.TimeTravelling)
                return UpdateAction.Delete;
            return UpdateAction.None;
        }

        public override void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, int time)
        {
            // Hidden at and after the collection time, so viewing an earlier time draws it again.
            if (collecttime == null || collecttime > time)
                base.Render(batch, mapping, time);
        }

        /// <summary>
        /// recollect is true when the object had already been collected at a later time.
        /// </summary>
        protected abstract void HasBeenCollected(int time, bool recollect);
    }

    class Orb : Collectable
    {
        private const int FRAME_DELAY = 3;
        private const int MAX_FRAMES = 16;

        private const float GLOW_SPEED0 = 0.02f;
        private const float GLOW_SPEED1 = -0.03f;
        private const float GLOW_SPEED2 = 0.035f;
        private const float GLOW_SPEED3 = -0.01f;

        private const int SWOOSH_COUNT = 8;

        /// <summary>
        /// Shared HUD state. countangle and countspeed rotate the count text, and flashorbscale and
        /// flashorbalpha size and fade the expanding orb flash; StaticUpdate advances all of them.
        /// </summary>
        static float countangle;
        static float countspeed;
        static float flashorbscale;
        static float flashorbalpha;

        /// <summary>
        /// Ticks left of the not-enough warning; NotEnough sets it to 50 and StaticUpdate counts it
        /// down.
        /// </summary>
        static int notenoughcount;

        public Orb(System.IO.BinaryReader reader)
            : base(reader)
        {
            //Setup the texture & info
            Vector pos = info[0].pos;
            Direction up = info[0].up;
            int scale = info[0].scale;
            // The position, facing and scale read by the base constructor are copied into all five
            // layers: four glow sprites, and the animated core in slot 4, which becomes main.
            info = new ObjectInfo[5];

            info[0].Init();
            info[0].tex = ContentStore.Objects.orbglow[0];
            info[0].up = up;
            info[0].scale = scale;
            info[0].pos = pos;
            info[0].size = new Vector(0x10000, 0x10000);

            info[1].Init();
            info[1].tex = ContentStore.Objects.orbglow[1];
            info[1].up = up;
            info[1].scale = scale;
            info[1].pos = pos;
            info[1].size = new Vector(0x10000, 0x10000);

            info[2].Init();
            info[2].tex = ContentStore.Objects.orbglow[2];
            info[2].up = up;
            info[2].scale = scale;
            info[2].pos = pos;
            info[2].size = new Vector(0x10000, 0x10000);

            info[3].Init();
            info[3].tex = ContentStore.Objects.orbglow[3];
            info[3].up = up;
            info[3].scale = scale;
            info[3].pos = pos;
            info[3].size = new Vector(0x10000, 0x10000);

            info[4].Init();
            info[4].tex = ContentStore.Objects.orbmain[0];
            info[4].up = up;
            info[4].scale = scale;
            info[4].pos = pos;
            info[4].size = new Vector(0x10000, 0x10000);
            main = 4;

            Init();
        }

        protected override void HasBeenCollected(int time, bool recollect)
        {
            // Only a first collection adds to the saved orb total and starts the HUD spin and
            // flash; a recollect at an earlier time only replays the sound and the swooshes.
            if (!recollect)
            { 
                GameProgress.SaveGame.OrbCount += 1;
                countspeed = 0.3f;

                flashorbscale = 1;
                flashorbalpha = 1;
            }
            Global.soundman.PlaySound("Orb_Collect");
            // A random start angle, then SWOOSH_COUNT effects spaced evenly around the circle, 45
            // degrees apart for 8.
            float angle = Global.RndFloat() * (float)Math.PI * 2;
            for (int i = 0; i < SWOOSH_COUNT; i++)
                OrbSwoosh.CreateNew(Centre, angle + i * (float)Math.PI * 2 / SWOOSH_COUNT, info[main].scale);
        }


        public override void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, int time)
        {
            // Each glow layer turns at its own rate, and the opposite signs make alternate layers
            // turn the other way.
            info[0].angle = time * GLOW_SPEED0;
            info[1].angle = time * GLOW_SPEED1;
            info[2].angle = time * GLOW_SPEED2;
            info[3].angle = time * GLOW_SPEED3;

            info[4].tex = FrameAtTime(time);

            base.Render(batch, mapping, time);
        }

        public static void NotEnough()
        {
            notenoughcount = 50;
        }

        public static void StaticUpdate()
        {
            // A damped spring: each tick the speed loses 5 percent and is pulled back by a
            // sixteenth of the angle, so the 0.3 kick from a collection makes the count text
            // wobble and then settle at zero.
            countspeed *= 0.95f;
            countspeed -= countangle / 16;
            countangle += countspeed;

            // The flash grows by 0.15 and fades by 0.05 per tick, so starting from 1 it is gone
            // after 20 ticks at about 4 times its size.
            if (flashorbalpha > 0)
            {
                flashorbscale += 0.15f;
                flashorbalpha -= 0.05f;
            }

            if (notenoughcount > 0)
                notenoughcount--;
        }

        public static void RenderHUD(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, int orbcount)
        {
            Microsoft.Xna.Framework.Vector2 pos =
                new Microsoft.Xna.Framework.Vector2(
                    Global.screenWidth - 128 * Global.ScreenScaleF,
                    96 * Global.ScreenScaleF
                    );

            Microsoft.Xna.Framework.Color col = Microsoft.Xna.Framework.Color.White;

            float textsize = 0.4f;

            GameTex glowtex = ContentStore.Objects.orbglow[0];
            glowtex.Draw(batch, pos, Microsoft.Xna.Framework.Color.White, Global.ticker * GLOW_SPEED0,
                glowtex.Centre, Global.ScreenScaleF,
                Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

            glowtex = ContentStore.Objects.orbglow[1];
            glowtex.Draw(batch, pos, Microsoft.Xna.Framework.Color.White, Global.ticker * GLOW_SPEED1,
                glowtex.Centre, Global.ScreenScaleF,
                Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

            GameTex gametex = Orb.FrameAtTime(Global.ticker);
            gametex.Draw(batch, pos, Microsoft.Xna.Framework.Color.White, 0,
                gametex.Centre, Global.ScreenScaleF,
                Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);

            // Text stays at double size for the first 20 of the 50 warning ticks, then shrinks
            // linearly back to 0.4; at 15 ticks left it is 0.4 + 0.4 * 0.5 = 0.6.
            if (notenoughcount > 30)
                textsize = 0.8f;
            else if (notenoughcount > 0)
                textsize = 0.4f + 0.4f * (notenoughcount / 30.0f);

            // Solid red while more than 10 ticks remain, then green and blue rise back toward
            // white; at 5 ticks left both are 0.5.
            if (notenoughcount > 10)
                col = Microsoft.Xna.Framework.Color.Red;
            else if (notenoughcount > 0)
            {
                float greenblue = 1 - notenoughcount / 10.0f;
                col = new Microsoft.Xna.Framework.Color(1, greenblue, greenblue);
            }

            TextMan.DrawText(Global.gamefont, batch, orbcount.ToString(), pos,
                col, countangle, textsize * Global.ScreenScaleF,
                TextMan.DrawFlags.Centred);

            // Drawn last, over the count, at the growing flash scale.
            if (flashorbalpha > 0)
            {
                Microsoft.Xna.Framework.Color flashcolor =
                    new Microsoft.Xna.Framework.Color(flashorbalpha, flashorbalpha, flashorbalpha, flashorbalpha);
                gametex.Draw(batch, pos, flashcolor, 0,
                gametex.Centre, flashorbscale * Global.ScreenScaleF,
                Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Moves on one frame every FRAME_DELAY ticks and loops over MAX_FRAMES; time 50 gives 50 /
        /// 3 = 16, which wraps to frame 0.
        /// </summary>
        static GameTex FrameAtTime(int time)
        {
            return ContentStore.Objects.orbmain[(time / FRAME_DELAY) % MAX_FRAMES];
        }
    }
}

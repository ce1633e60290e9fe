/*
 * Runs the end-of-game sequence: a scrolling block of story and credit lines drawn over a
 * full-height ending image, with a white flash that fades out at the start. The caller calls
 * Update once per frame and Draw afterwards, and Update returns true once the scroll has stopped
 * and the player presses MenuSelect. The two methods share the scroll offset and the fade counter,
 * and Draw draws everything inside its own Begin/End pair.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Gateways
{
    class Credits
    {
        /// <summary>
        /// Created in the constructor and used only by Draw, which opens and closes it on every
        /// call.
        /// </summary>
        SpriteBatch batch;
        /// <summary>
        /// Gap between successive lines in unscaled pixels; Draw multiplies it by
        /// Global.ScreenScaleF.
        /// </summary>
        const float LINE_SPACE = 32;
        /// <summary>
        /// One entry per drawn line, top to bottom. Empty strings are deliberate blank lines, and
        /// long runs of them hold the sections apart while scrolling.
        /// </summary>
        string[] credits = {"Ed finally returns to the lab's command",
                             "centre and is surprised to find everything",
                            "is as normal.",
                            "",
                            "Pulling up a chair he rewinds the CCTV",
                            "footage to the previous day to see how",
                            "he managed to get locked in the lab.",
                            "",
                            "",
                            "\"No, it can't be!  It was me,... I hid",
                            "the gateway guns all over the lab and",
                            "rewired everything to trap myself down there.",
                            "That explains why I was suspiciously able",
                            "to reach all those items that helped me.",
                            "But why,... why would I do this?\"",
                            "",
                            "",
                            "Ed suddenly notices a letter left beside",
                            "the main console.",
                            "",
                            "",
                            "\"Well done Ed, I knew we'd be able to",
                            "figure it out!  But you're probably",
                            "wondering what on earth is going on.",
                            "",
                            "Don't you remember the boredom of being",
                            "stuck out here working on your research",
                            "day in, day out?  Well, I decided it was",
                            "time to spice things up a little.  After",
                            "inventing the gateway guns I've been",
                            "feeling so unchallenged so I decided to",
                            "set myself a challenge that could only",
                            "be solved using the gateway guns.",
                            "",
                            "Everything is in place now and I'm just",
                            "about to take a memory loss pill so I", 
                            "won't know how to solve all the puzzles.",
                            "I know this is going to be fun!\"",
                            "",
                            "",
                            "It all finally makes sense,...",
                            "Relieved that his work isn't in danger",
                            "after all, Ed relaxes and returns to",
                            "his research.",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "Concept, Game Design, Programming",
                            "",
                            "Alex Carver",
                            "",
                            "",
                            "Graphics",
                            "",
                            "Jordan Reeve (Inkwell Studio)",
                            "",
                            "",
                            "Music",
                            "",
                            "Chris Harlow",
                            "",
                            "",
                            "Sound",
                            "",
                            "Dana Whitfield",
                            "",
                            "",
                            "Playtest Feedback",
                            "",
                            "BlueKiteStudio",
                            "NorthlightDev",
                            "PaperCraneWorks",
                            "QTest",
                            "foxmoth",	
                            "Odd Lantern",
                            "Pixelbarn",
                            "Lemon Tree Interactive",
                            "Sparrow Code",
                            "Bright Spark",
                            "Lumen Works",
                            "Titanus",
                            "Corvel Play",
                            "Hold Tight",
                            "Evan Marsh",
                            "Oliver Brandt",
                            "Léon",
                            "Kim Hollis",
                            "Ryan Toller",
                            "",
                            "",
                            "Special Thanks",
                            "",
                            "Peter Lindqvist",
                            "Martin Ashby",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "Dedicated to the memory of Walter Kestrel",
                            "1949 - 2010",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "Thanks for playing!",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "",
                            "T H E   E N D"
                        };

        /// <summary>
        /// Screen Y of the first line. It starts 128 pixels below the bottom edge so the text
        /// scrolls in from off screen.
        /// </summary>
        float creditspos = Global.screenHeight + 128;

        /// <summary>
        /// Frames left in the opening white flash. Draw turns it into an overlay alpha of
        /// fadein/200, so the flash starts fully opaque and fades out linearly over 200 updates.
        /// </summary>
        int fadein = 200;

        public Credits()
        {
            // Uses the shared graphics device, so Global.graphics must exist before the credits
            // are constructed.
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
        }

        /// <summary>
        /// Moves the text up half a pixel per call until its resting point is reached. Only after
        /// that is MenuSelect checked, so the player cannot skip the scroll.
        /// </summary>
        public bool Update()
        {
            // The stop point places the last line at 384 - 32 = 352 scaled pixels. Line i is drawn
            // at creditspos + i*32*scale, and once creditspos reaches (384 - 32*Length)*scale,
            // line Length-1 lands at (384 - 32)*scale.
            if (creditspos > (384-(credits.Length*LINE_SPACE))*Global.ScreenScaleF)
                creditspos-=0.5f;
            else if (Input.ButtonHit(Input.Button.MenuSelect))
                return true;

            // The flash counts down separately from the scroll, so it fades over the first 200
            // frames no matter where the text is.
            if (fadein > 0)
                fadein--;
            return false;
        }

        /// <summary>
        /// Draws the background, then every credit line, then the flash overlay, in that order, so
        /// the flash covers both the image and the text.
        /// </summary>
        public void Draw()
        {
            // NonPremultiplied blending lets the straight-alpha white colour built below fade the
            // overlay as its alpha drops.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            Texture2D ending = ContentStore.Title.ending;
            // The origin at the texture centre, together with the centreScreen position, keeps the
            // image centred at any scale.
            Vector2 origin = new Vector2(ending.Width / 2, ending.Height / 2);
            // Scales the image to exactly fill the screen height. The width follows the image's
            // own aspect ratio, so it may be narrower or wider than the screen.
            float scale = (float)Global.screenHeight / (float)ending.Height;
            batch.Draw(ending, Global.centreScreen, null, Color.White, 0, origin, scale, SpriteEffects.None, 0);

            // The X value is the horizontal centre, because each line is drawn with HorCentre.
            Vector2 pos = new Vector2(Global.screenWidth /2, creditspos);

            Color c = new Color(171, 150, 255);

            // Every line is drawn each frame, including lines that are off screen.
            for (int i = 0; i < credits.Length; i++)
            {
                // The black copy is offset 2 pixels down and right and drawn first, so the
                // coloured text drawn next sits on top as a drop shadow.
                Vector2 shadow = pos + new Vector2(2, 2);
                TextMan.DrawText(Global.gamefont, batch, credits[i], shadow, Color.Black, 0, 0.5f* Global.ScreenScaleF, TextMan.DrawFlags.HorCentre);
                TextMan.DrawText(Global.gamefont, batch, credits[i], pos, c, 0, 0.5f * Global.ScreenScaleF, TextMan.DrawFlags.HorCentre);
                // Uses the same scaled spacing as the stop test in Update, which keeps the final
                // resting place consistent.
                pos.Y += LINE_SPACE * Global.ScreenScaleF;
            }

            if (fadein > 0)
            {
                // Colour components here are floats in 0..1, giving white with alpha fadein/200,
                // for example 0.5 when fadein is 100.
                c = new Color(1f,1f,1f,fadein/200f);
                batch.Draw(ContentStore.Title.whitepixel, Global.ScreenRect, null, c);
            }

            batch.End();
        }
    }
}

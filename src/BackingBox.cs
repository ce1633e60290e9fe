/*
 * Draws a tilted menu panel from a three-by-three tile sheet, optionally over a cropped background
 * picture, and places text and textures on it. Each Update eases the tilt toward a target from
 * NewAngle, and changing angle or scale rebuilds one transform matrix. Draw, DrawText and DrawTex
 * pass offsets from the box centre through that matrix, so everything turns and scales together
 * about Centre.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
    //Class for a back box, usually for a menu
    class BackingBox
    {
        Texture2D backtex;
        SpriteSheetAnimation tex;
        int width, height;
        /// <summary>
        /// While null, Centre reads Global.centreScreen afresh on each access.
        /// </summary>
        Vector2? centre;
        float targetangle, angle;
        Vector2 scale;
        Matrix transform;

        public Texture2D BackTex { set { backtex = value; } }
        public Vector2 Centre
        {
            get { return (centre.HasValue) ? centre.Value : Global.centreScreen; }
            set { centre = value; }
        }
        float Angle
        {
            get { return angle; }
            set { angle = value; SetTransform(); }
        }
        public Vector2 Scale
        {
            get { return scale; }
            set { scale = value; SetTransform(); }
        }

        void SetTransform()
        {
            // Global.ScreenScaleF is read here, so a changed screen scale takes effect the next
            // time Update assigns Angle.
            transform = Matrix.CreateScale(ScreenScale.X, ScreenScale.Y, 0) * Matrix.CreateRotationZ(angle);
        }

        BackingBox(SpriteSheetAnimation tex, int width, int height)
        {
            this.tex = tex;
            this.width = width;
            this.height = height;
            // Scale goes first so a transform exists; the box then starts at its first target tilt
            // without easing.
            Scale = Vector2.One;
            NewAngle();
            Angle = targetangle;
        }

        //Create a box so it fits closest to a pixel size, with mininum 2*2
        public static BackingBox FitToPixels(SpriteSheetAnimation tex, Vector2 size)
        {
            // Ceiling division: 100 pixels with 32-pixel tiles gives (100 + 31) / 32 = 4 tiles, or
            // 128 pixels.
            int width = (int)((size.X + (tex[0].Width - 1))/ tex[0].Width);
            int height = (int)((size.Y + (tex[0].Height - 1)) / tex[0].Height);
            if (width < 2) width = 2;
            if (height < 2) height = 2;

            return new BackingBox(tex, width, height);
        }

        //Pixel width, height
        int PixWidth { get { return width * tex[0].Width; } }
        int PixHeight { get { return height * tex[0].Height; } }

        //New target angle - doesn't immediately twist
        public void NewAngle()
        {
            // Flips the tilt's sign on each call, so the first call, with targetangle still 0,
            // picks a negative tilt.
            if (targetangle < 0)
                targetangle = 0.02f + 0.04f * Global.RndFloat();
            else
                targetangle = -(0.02f + 0.04f * Global.RndFloat());
        }

        //Is the mouse waving over the square?
        public bool MouseOver
        {
            get
            {
                int w = (int)(PixWidth * Global.ScreenScaleF);
                int h = (int)(PixHeight * Global.ScreenScaleF);
                // Axis-aligned test with exclusive bounds around Centre; neither the tilt nor
                // Scale is applied.
                return (Input.MousePos.X > Centre.X - w / 2 && Input.MousePos.X < Centre.X + w / 2 && Input.MousePos.Y > Centre.Y - h / 2 && Input.MousePos.Y < Centre.Y + h / 2);
            }
        }

        public void Update()
        {
            // Closes one eighth of the remaining gap per call: easing from 0 toward 0.04 gives
            // 0.005, then about 0.0094.
            Angle += (targetangle - Angle) / 8;
        }

        //Draw the box and backing image
        public void Draw(SpriteBatch batch)
        {
            //Draw backing
            if (backtex != null)
            {
                Vector2 origin = new Vector2(PixWidth / 2, PixHeight / 2);
                // Crops a box-sized rectangle from the middle of the picture; the centred origin
                // makes it turn about Centre, under the tiles drawn next.
                Rectangle backrect = new Rectangle((backtex.Width - PixWidth) / 2, (backtex.Height - PixHeight) / 2, PixWidth, PixHeight);
                batch.Draw(backtex, Centre, backrect, Color.White, angle, origin, ScreenScale, SpriteEffects.None, 0);
            }
            //Draw box
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    // Column adds 0, 1 or 2 for left, middle, right, and row adds 0, 3 or 6 for
                    // top, middle, bottom: the top-right corner is 2, the bottom-left 6.
                    int index = 0;
                    if (i == width - 1)
                        index += 2;
                    else if (i > 0)
                        index++;
                    if (j == height - 1)
                        index += 6;
                    else if (j > 0)
                        index += 3;
                    Vector2 offset = new Vector2(); 
                    offset.X = -PixWidth / 2f + i * tex[0].Width;
                    offset.Y = -PixHeight / 2f + j * tex[0].Height;
                    DrawTex(batch, tex[index], offset, Color.White, Vector2.Zero, 1);
                }
            }
        }

        public void DrawText(SpriteBatch batch, string text, Vector2 offset, Color color, float scale, TextMan.DrawFlags flags)
        {
            Vector2 pos = GetOffsetPos(offset);
            TextMan.DrawText(Global.chalkfont, batch, text, pos, color, angle, scale * ScreenScale, flags);
        }

        public void DrawTex(SpriteBatch batch, GameTex tex, Vector2 offset, Color color, Vector2 origin, float scale)
        {
            Vector2 pos = GetOffsetPos(offset);
            tex.Draw(batch, pos, color, angle, origin, scale * ScreenScale, SpriteEffects.None, 0);
        }

        Vector2 GetOffsetPos(Vector2 offset)
        {
            offset = Vector2.Transform(offset, transform);
            return Centre + offset;
        }

        Vector2 ScreenScale { get { return scale * Global.ScreenScaleF; } }
    }
}

/*
 * Paints a full-screen old-display look over the rendered frame: a grain of random grey texels,
 * repeating darker rows, and an optional fading white flash. DrawScanLines reuses the quad
 * positions, blend and sampler states, world and projection that DrawNoise leaves behind, so Draw
 * must run them in that order. Flash starts a countdown that Update lowers and Draw turns into
 * overlay opacity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Gateways
{
    static class Effect_ScanLines
    {
        static SpriteBatch batch;

        static BasicEffect effect;
        /// <summary>
        /// Screen-sized triangle-strip quad shared by both passes; only its texture coordinates
        /// differ between them.
        /// </summary>
        static VertexPositionTexture[] noisepoly;

        static BlendState noiseblend;

        static Texture2D noise, scanlines;

        /// <summary>
        /// Vertical phase of the scan lines as a fraction of one pattern height, kept between
        /// frames.
        /// </summary>
        static float scanoffset;

        static int flash;

        /// <summary>
        /// Needs Global.graphics to exist before the class is first touched.
        /// </summary>
        static Effect_ScanLines()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);

            noisepoly = new VertexPositionTexture[4];

            noiseblend = new BlendState();
            // Source times destination plus destination times source gives double their product,
            // so near-128 grey leaves the frame almost unchanged while lighter texels brighten it
            // and darker ones dim it.
            noiseblend.ColorSourceBlend = Blend.DestinationColor;
            noiseblend.ColorDestinationBlend = Blend.SourceColor;

            noise = new Texture2D(Global.graphics.GraphicsDevice, 256, 256);
            Color[] noisemem = new Color[noise.Width * noise.Height];
            // Contrast 22 gives bias 117, so each channel falls in 117 to 138, close to the
            // neutral grey of the blend.
            int contrast = 22;
            int bias = 128 - contrast / 2;
            for (int i = 0; i < noisemem.Length; i++)
                noisemem[i] = new Color(bias + Global.rnd.Next(contrast), bias + Global.rnd.Next(contrast), bias + Global.rnd.Next(contrast));
            noise.SetData<Color>(noisemem);

            scanlines = new Texture2D(Global.graphics.GraphicsDevice, 4, 8);
            Color[] scanmem = new Color[scanlines.Width * scanlines.Height];
            for (int y = 0; y < scanlines.Height; y++)
            {
                Color col = new Color(128, 128, 128);
                // The bottom two of the eight rows are darker, giving one dark band every eight
                // texels when tiled.
                if (y == scanlines.Height-2 || y== scanlines.Height-1)
                    col = new Color(122, 122, 122);
                for (int x = 0; x < scanlines.Width; x++)
                    scanmem[y * scanlines.Width + x] = col;
            }
            scanlines.SetData<Color>(scanmem);

            effect = new BasicEffect(Global.graphics.GraphicsDevice);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = false;
            effect.LightingEnabled = false;
        }

        public static void Flash()
        {
            flash = 20;
        }

        public static void Update()
        {
            if (flash > 0)
                flash--;
        }

        public static void Draw(Map.Mapping mapping)
        {
            DrawNoise();

            DrawScanLines(mapping);

            if (flash > 0)
            {
                Rectangle r = new Rectangle(0, 0, Global.screenWidth, Global.screenHeight);
                // Opacity follows the countdown: 20 gives full white, 10 gives half, and it
                // reaches zero after twenty Update calls.
                Color col = new Color(1f, 1f, 1f, flash / 20f);
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                batch.Draw(ContentStore.Title.whitepixel, r, null, col);
                batch.End();
            }
        }

        static void DrawNoise()
        {
            Global.graphics.GraphicsDevice.BlendState = noiseblend;
            // Wrap addressing lets coordinates past 1 tile the small textures over the whole
            // screen.
            Global.graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            noisepoly[0].Position = new Vector3(0, 0, 0);
            noisepoly[1].Position = new Vector3(Global.screenWidth, 0, 0);
            noisepoly[2].Position = new Vector3(0, Global.screenHeight, 0);
            noisepoly[3].Position = new Vector3(Global.screenWidth, Global.screenHeight, 0);

            // New random offsets on each draw make the grain move every frame.
            float u = Global.RndFloat();
            float v = Global.RndFloat();
            float w = (float)Global.screenWidth / (float)noise.Width;
            float h = (float)Global.screenHeight / (float)noise.Width;

            noisepoly[0].TextureCoordinate = new Vector2(u, v);
            noisepoly[1].TextureCoordinate = new Vector2(u+w, v);
            noisepoly[2].TextureCoordinate = new Vector2(u, v+h);
            noisepoly[3].TextureCoordinate = new Vector2(u+w, v+h);

            effect.Texture = noise;
            effect.Projection = Global.projection;
            effect.World = Matrix.CreateTranslation(-Global.screenWidth / 2, -Global.screenHeight / 2, 0);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Global.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, noisepoly, 0,  2);
            }
        }

        static void DrawScanLines(Map.Mapping mapping)
        {
            float quarterturns = mapping.Angle / (MathHelper.Pi / 2);

            // The phase is only refreshed at these three scales and at exact quarter-turn angles;
            // otherwise the last value is reused.
            if (mapping.Scale == 1 << 15 || mapping.Scale == 1 << 16 || mapping.Scale == 1 << 17)
            {
                if ((int)quarterturns == quarterturns)
                {
                    int ycomp = (int)(Math.Cos(mapping.Angle) * (mapping.centre.y / 2048));
                    int xcomp = (int)(Math.Sin(mapping.Angle) * (mapping.centre.x / 2048));
                    scanoffset = (float)(Global.LongMultiply(ycomp + xcomp, mapping.Scale) % scanlines.Height) / scanlines.Height;
                }
            }

            // Pattern repeats down the screen: a quotient of 240 makes v span 30 repeats of the
            // eight-row texture.
            float scalemodheight = (float)Global.LongDivide(Global.screenHeight, Global.ScreenScale) / scanlines.Height;

            // U stays 0 since every column of the scan-line texture is identical.
            noisepoly[0].TextureCoordinate = new Vector2(0,scanoffset);
            noisepoly[1].TextureCoordinate = new Vector2(0,scanoffset);
            noisepoly[2].TextureCoordinate = new Vector2(0,scanoffset + scalemodheight);
            noisepoly[3].TextureCoordinate = new Vector2(0,scanoffset + scalemodheight);

            effect.Texture = scanlines;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Global.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, noisepoly, 0, 2);
            }
        }
    }
}

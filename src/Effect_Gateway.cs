/*
 * Builds a fixed cloud of 96 randomly sized and textured quads for a gateway effect and uploads
 * them once to GPU vertex and index buffers. The constructor also clones the shared gateway shader
 * and picks its texture by color. Update raises a frame counter that is passed to the shader as
 * Time. Render sets the camera, scale and area bounds, draws every quad additively, then sets
 * alpha blending back. The buffers are never rewritten after construction; only effect parameters
 * change per frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Gateways
{
    class Effect_Gateway
    {
        public enum Color { Green, Red, Blue, Purple, White };
        /// <summary>
        /// Each part is one quad, so 96 parts give 384 vertices and 576 indices, well inside the
        /// range of the 16-bit indices.
        /// </summary>
        const int PART_COUNT = 96;
        VertexBuffer pointbuf;
        IndexBuffer indexbuf;
        Effect effect;



        int time;
        public Effect_Gateway(Color color)
        {
            VertexGateway[] quadverts = new VertexGateway[PART_COUNT * 4];
            short[] quadinds = new short[PART_COUNT * 6];

            for (int i = 0; i < PART_COUNT; i++)
            {
                Vector2 pos = Vector2.Zero;
                Vector2 texpos = Vector2.Zero;
                Vector4 info = Vector4.Zero;
                // Stays zero for every vertex built here.
                Vector2 offset = Vector2.Zero;

                // Picks one of four quadrants of the texture, which is split into a 2x2 grid of
                // half-size cells.
                int texindex = Global.rnd.Next(4);

                // For example, a random value of 0.4 gives a scale of 0.7, so the corners sit at
                // plus or minus 11.2 instead of 16.
                float scale = 0.5f + 0.5f * Global.RndFloat();
                info.X = Global.RndFloat();

                // The magnitude is 0.001 plus up to a further 0.001, for example 0.0015 for a
                // random value of 0.5, and the next line flips its sign half the time.
                info.Y = 1f / 1000f + 1f / 1000f * Global.RndFloat();
                if (Global.rnd.Next(2) == 0) info.Y = -info.Y;

                // Z is a random angle in radians. W is centred on zero, for example 0.015 for a
                // random value of 0.8.
                info.Z = MathHelper.TwoPi * Global.RndFloat();
                info.W = 0.05f * (Global.RndFloat() - 0.5f);

                // Corners go (-,-), (+,-), (-,+), (+,+), and the texture coordinates below follow
                // the same order, so each corner maps to the matching corner of its quadrant.
                for (int j = 0; j < 4; j++)
                {
                    if (j == 0) pos = new Vector2(-16, -16);
                    if (j == 1) pos = new Vector2(16, -16);
                    if (j == 2) pos = new Vector2(-16, 16);
                    if (j == 3) pos = new Vector2(16, 16);

                    pos *= scale;

                    Vector2 texbase = Vector2.Zero;
                    if (texindex == 0) texbase = new Vector2(0, 0);
                    if (texindex == 1) texbase = new Vector2(0.5f, 0);
                    if (texindex == 2) texbase = new Vector2(0, 0.5f);
                    if (texindex == 3) texbase = new Vector2(0.5f, 0.5f);

                    // For example, texindex 3 at corner 3 gives (1, 1), the far corner of the
                    // texture.
                    if (j == 0) texpos = new Vector2(texbase.X, texbase.Y);
                    if (j == 1) texpos = new Vector2(texbase.X + 0.5f, texbase.Y);
                    if (j == 2) texpos = new Vector2(texbase.X, texbase.Y + 0.5f);
                    if (j == 3) texpos = new Vector2(texbase.X + 0.5f, texbase.Y + 0.5f);

                    quadverts[i * 4 + j] = new VertexGateway(pos, texpos, info, offset);
                }

                // Quad i uses vertices 4i to 4i+3 as two triangles, (0,1,2) and (2,1,3), which
                // share the 1–2 diagonal.
                quadinds[i * 6] = (short)(i * 4);
                quadinds[i * 6 + 1] = (short)(i * 4 + 1);
                quadinds[i * 6 + 2] = (short)(i * 4 + 2);
                quadinds[i * 6 + 3] = (short)(i * 4 + 2);
                quadinds[i * 6 + 4] = (short)(i * 4 + 1);
                quadinds[i * 6 + 5] = (short)(i * 4 + 3);
            }

            pointbuf = new VertexBuffer(Global.graphics.GraphicsDevice, typeof(VertexGateway), PART_COUNT * 4, BufferUsage.WriteOnly);
            pointbuf.SetData(quadverts);

            indexbuf = new IndexBuffer(Global.graphics.GraphicsDevice, IndexElementSize.SixteenBits, PART_COUNT * 6, BufferUsage.WriteOnly);
            indexbuf.SetData(quadinds);

            // Cloning lets each instance hold its own Texture and Time without changing the shared
            // effect.
            effect = ContentStore.Effects.gateway.Clone();
            effect.CurrentTechnique = effect.Techniques["Gateway"];
            if (color == Color.Green) effect.Parameters["Texture"].SetValue(ContentStore.Effects.gatewayblobgreen);
            if (color == Color.Red) effect.Parameters["Texture"].SetValue(ContentStore.Effects.gatewayblobred);
            if (color == Color.Blue) effect.Parameters["Texture"].SetValue(ContentStore.Effects.gatewayblobblue);
            if (color == Color.Purple) effect.Parameters["Texture"].SetValue(ContentStore.Effects.gatewayblobpurple);
            if (color == Color.White) effect.Parameters["Texture"].SetValue(ContentStore.Effects.gatewayblobwhite);
        }

        public void Update()
        {
            time++;

            effect.Parameters["Time"].SetValue(time);
        }

        public void Render(Map.Mapping mapping, Rectangle area, float scale)
        {
            Global.graphics.GraphicsDevice.BlendState = BlendState.Additive;

            effect.Parameters["View"].SetValue(mapping.GetView());
            effect.Parameters["Projection"].SetValue(Global.projection);
            effect.Parameters["Scale"].SetValue(scale);

            effect.Parameters["MinXPos"].SetValue(area.Left);
            effect.Parameters["MaxXPos"].SetValue(area.Right);
            effect.Parameters["MinYPos"].SetValue(area.Top);
            effect.Parameters["MaxYPos"].SetValue(area.Bottom);

            // 576 indices in a triangle list give 192 triangles, two per quad.
            int numpoints = PART_COUNT * 6;
            int numprims = numpoints / 3;

            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                Global.graphics.GraphicsDevice.SetVertexBuffer(pointbuf);
                Global.graphics.GraphicsDevice.Indices = indexbuf;

                Global.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numpoints, 0, numprims);

                // Unbinding keeps later draws from picking up these buffers by accident.
                Global.graphics.GraphicsDevice.SetVertexBuffer(null);
                Global.graphics.GraphicsDevice.Indices = null;
            }

            // Alpha blending is set here whatever the blend state was before Render.
            Global.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
        }

        /// <summary>
        /// Each vertex takes 40 bytes: pos 8, texpos 8, info 16 and offset 8. The element offsets
        /// 0, 8, 16 and 32 follow that field order.
        /// </summary>
        struct VertexGateway :
            IVertexType
        {
            Vector2 pos;
            Vector2 texpos;
            Vector4 info;
            Vector2 offset;


            public static VertexElement[] Elements;
            public static int SizeInBytes;
            static VertexDeclaration vertexdecl;

            public VertexDeclaration VertexDeclaration
            {
                get
                {
                    return vertexdecl;
                }
            }

            public VertexGateway(Vector2 pos, Vector2 texpos, Vector4 info, Vector2 offset)
            {
                this.pos = pos;
                this.texpos = texpos;
                this.info = info;
                this.offset = offset;
            }

            static VertexGateway()
            {
                // Info and offset go to the shader as PointSize usages 0 and 1.
                Elements = new[] 
                {   new VertexElement( 0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0), 
                    new VertexElement( 8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0), 
                    new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.PointSize, 0), 
                    new VertexElement(32, VertexElementFormat.Vector2, VertexElementUsage.PointSize, 1) };

                // Must equal 8+8+16+8. Changing the fields means changing these offsets and this
                // size together.
                SizeInBytes = 40;

                vertexdecl = new VertexDeclaration(Elements);
            }
        }
    }
}

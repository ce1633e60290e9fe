/*
 * Draws textured, unlit triangles with the mapping's view and the global projection through one
 * effect built once; the texture is swapped in per call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Gateways
{
    static class ModelVertPosTex
    {
        static BasicEffect effect;

        static ModelVertPosTex()
        {
            effect = new BasicEffect(Global.graphics.GraphicsDevice);
            effect.TextureEnabled = true;
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = false;
            // Identity world: vertices are expected in world coordinates.
            effect.World = Matrix.Identity;
        }

        public static void Render(Map.Mapping mapping, VertexPositionTexture[] verts, Texture2D tex)
        {
            effect.View = mapping.GetView();
            effect.Projection = Global.projection;
            effect.Texture = tex;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Vertices are read in threes, one triangle each; any one or two left over are not
                // drawn.
                Global.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, verts, 0, verts.Length / 3);
            }
        }
    }
}

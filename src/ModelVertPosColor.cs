/*
 * Draws coloured, unlit triangles with the mapping's view and the global projection, using one
 * effect built once by the static constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Gateways
{
    static class ModelVertPosColor
    {
        static BasicEffect effect;

        static ModelVertPosColor()
        {
            effect = new BasicEffect(Global.graphics.GraphicsDevice);
            effect.TextureEnabled = false;
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = true;
            // World stays identity, so vertices must already be in world coordinates.
            effect.World = Matrix.Identity;
        }

        public static void Render(Map.Mapping mapping, VertexPositionColor[] verts)
        {
            effect.View = mapping.GetView();
            effect.Projection = Global.projection;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Every three vertices form one triangle; a remainder of one or two is left out.
                Global.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleList, verts, 0, verts.Length / 3);
            }
        }
    }
}

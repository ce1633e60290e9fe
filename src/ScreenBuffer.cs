using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	/// <summary>
	/// Draws one quad over the whole screen (or render target) with the effect that the caller
	/// has just applied. Positions are in clip space with Y flipped, and texture coordinates run
	/// 0..1 from the top left, as in Effect_Lighting's grid.
	/// </summary>
	static class ScreenBuffer
	{
		static readonly VertexPositionTexture[] verts =
		{
			new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0)),
			new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0)),
			new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
			new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 1)),
		};

		public static void Render()
		{
			Global.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, verts, 0, 2);
		}
	}
}

/*
 * Fades textures towards greyscale and back. Start and Stop only set the fade direction. Update,
 * called once per frame, moves a shared grey level by 0.02 per call within 0 to 0.75. Apply reads
 * that level and, while the fade is active, draws the texture through the "GreyScale" shader into
 * a fresh render target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	internal static class Effect_Greyscale
	{
		private static SpriteBatch batch;

		private enum Stage
		{
			NotRunning,
			FadeToGrey,
			FadeFromGrey
		}
		private static Stage stage;
		private static float level;

		static Effect_Greyscale()
		{
			stage = Stage.NotRunning;
			level = 0f;

			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
		}

		public static void Start()
		{
			stage = Stage.FadeToGrey;
		}

		public static void Stop()
		{
			stage = Stage.FadeFromGrey;
		}

		public static void Update()
		{
			switch (stage)
			{
				case Stage.FadeToGrey:
					// From 0 the level reaches 0.74 after 37 calls, and the 38th overshoots to
					// 0.76, which is clamped to 0.75.
					if ((level += 0.02f) > 0.75f)
						level = 0.75f;
					break;
				case Stage.FadeFromGrey:
					// Stopping only ends once the level drops below zero, so Apply keeps drawing
					// through the shader until the fade-out finishes.
					if ((level -= 0.02f) < 0f)
					{
						stage = Stage.NotRunning;
						level = 0f;
					}
					break;
				default:
					return;
			}
		}

		public static Texture2D Apply(Texture2D maintex)
		{
			Effect greyscale = ContentStore.Effects.greyscale;

			if (stage == Stage.NotRunning)
				return maintex;

			greyscale.CurrentTechnique = greyscale.Techniques["GreyScale"];
			greyscale.Parameters["GreyLevel"].SetValue(level);

			RenderTarget2D rt = RenderTargets.GetNext;

            Global.graphics.GraphicsDevice.SetRenderTarget(rt);
			batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, greyscale);
			batch.Draw(maintex, Vector2.Zero, Color.White);
			batch.End();

			// Restores the back buffer as the target, so callers draw the returned texture to the
			// screen.
			Global.graphics.GraphicsDevice.SetRenderTarget(null);

			return rt;
		}
	}
}

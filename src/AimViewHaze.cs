/*
 * Draws a drifting haze over the triangle joining the player's position to the two points the
 * gate's GetPos returns for first argument false and true. The triangle is drawn as eight stacked
 * copies. Each copy reads the same texture through its own offset, and Update moves each offset
 * along its own direction, so the layers slide apart. The layers are drawn with wrapping and
 * additive blending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	static class AimViewHaze
	{
		const int HAZES = 8;

		static VertexPositionTexture[] aimverts = new VertexPositionTexture[HAZES * 3];
		static Vector2[] offsets = new Vector2[HAZES];
		static Vector2[] vectors = new Vector2[HAZES];
		static SamplerState sampstate = new SamplerState();

		static AimViewHaze()
		{
			sampstate.AddressU = TextureAddressMode.Wrap;
			sampstate.AddressV = TextureAddressMode.Wrap;

			for(int haze = 0; haze < HAZES; haze++)
			{
				// Directions are evenly spaced: haze 2 gets angle 2π·2/8 = π/2, and every layer
				// moves 0.2 per Update call.
				vectors[haze] = Global.AngleDistToVector(MathHelper.TwoPi * haze / HAZES, 0.2f);
				offsets[haze].X = 256f * Global.RndFloat();
				offsets[haze].Y = 256f * Global.RndFloat();
			}
		}

		static public void Update()
		{
			for(int haze = 0; haze < HAZES; haze++)
			{
				offsets[haze] += vectors[haze];
			}
		}

		static public void RenderAim(Map.Mapping mapping, Gate gate, Vector playpos)
		{
			//work out the coords
			Vector A = gate.GetPos(false, true, false);
			Vector B = gate.GetPos(true, true, false);
			Vector3 VPlayPos = playpos.Convert;
			Vector3 VA = A.Convert;
			Vector3 VB = B.Convert;
			for(int haze = 0; haze < HAZES; haze++)
			{
				aimverts[haze * 3 + 0].Position = VPlayPos;
				aimverts[haze * 3 + 1].Position = VA;
				aimverts[haze * 3 + 2].Position = VB;
				for(int i = 0; i < 3; i++)
				{
					// Position plus offset, divided by 256, makes the texture repeat every 256
					// units; the wrap sampler tiles coordinates beyond 1.
					Vector2 cur_coord = new Vector2((aimverts[i].Position.X + offsets[haze].X) / 256f, (aimverts[i].Position.Y + offsets[haze].Y) / 256f);
					aimverts[haze * 3 + i].TextureCoordinate = cur_coord;
				}
			}

			// The previous sampler is put back after drawing, while blending is set to AlphaBlend.
			SamplerState old = Global.graphics.GraphicsDevice.SamplerStates[0];
			Global.graphics.GraphicsDevice.BlendState = BlendState.Additive;
			Global.graphics.GraphicsDevice.SamplerStates[0] = sampstate;
			ModelVertPosTex.Render(mapping, aimverts, ContentStore.Player.aimviewhaze);
			Global.graphics.GraphicsDevice.SamplerStates[0] = old;
			Global.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
		}
	}
}

/*
 * Runs a full-screen warp that is started when the time gateway is cancelled while its second gate
 * is set. Start arms it from NotRunning. Update, called each frame, eases magnify and twist up to
 * their maxima, clears the time gates and resets objects at the peak, then springs both values
 * back until the twist settles. Apply redraws the finished frame through the paradoxwarp shader
 * while the effect runs, and returns the input texture unchanged when it is idle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Gateways
{
	static class Effect_Paradox
	{
		const float MAX_MAGNIFY_SCALE = 3.0f;
		const float MAX_TWIST_FACTOR = 4.0f;
		const int MAX_TIME = 60;	// frames


		static SpriteBatch batch;
		static Stage stage;
		static float magnify;
		static float twist;
		static float magnifychange;
		static float twistchange;


		static Effect_Paradox()
		{
			stage = Stage.NotRunning;
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
		}

		public static void Start()
		{
			if (stage == Stage.NotRunning)
			{
				Global.soundman.PlaySound("Paradox");

				stage = Stage.Initial;
				magnify = 1.0f;
				twist = 0.0f;
			}
		}

		public static bool Active
		{
			get { return stage != Stage.NotRunning; }
		}

		public static void Update()
		{
			if (stage == Stage.Initial)
			{
				// Each frame closes 1/16 of the remaining gap, so magnify starting at 1 becomes 1
				// + 2/16 = 1.125 after one step; this stage ends once magnify is within 0.1 of 3.
				magnify += (MAX_MAGNIFY_SCALE - magnify) / 16;
				twist += (MAX_TWIST_FACTOR - twist) / 16;
				if (Math.Abs(MAX_MAGNIFY_SCALE - magnify) < 0.1f)
				{
					// The gates and objects are reset at the peak of the warp, while the screen is
					// most distorted.
					RemoveTimeGates();
					stage = Stage.BounceBack;
					magnifychange = 1.0f;
					twistchange = 0.0f;
				}
			}
			if (stage == Stage.BounceBack)
			{
				magnify *= magnifychange;
				twist += twistchange;
				// magnifychange is a damped spring multiplier: while magnify is above 1,
				// (1/magnify - 1) is negative, so the multiplier drops below 1 and pulls magnify
				// back toward 1; the next line removes 12% of its deviation from 1 each frame.
				magnifychange *= ((1.0f / magnify) - 1.0f) * 0.1f + 1.0f;
				magnifychange = (magnifychange - 1.0f) * 0.88f + 1.0f;
				twistchange += -twist / 16.0f;
				twistchange *= 0.9f;

				// Only twist is tested for settling; magnify is not checked when the effect ends.
				if (Math.Abs(twist) < 0.001f && Math.Abs(twistchange) < 0.001f)
				{
					stage = Stage.NotRunning;
				}
			}
		}

		static void RemoveTimeGates()
		{
			// The time-travel gateway sits at the index given by its GateSelector.Type value; both
			// of its gates are cleared.
			Gateway gateway = Gateway.list[(int)GateSelector.Type.TimeTravel];
			gateway.SetGate(null, 0);
			gateway.SetGate(null, 1);
			Objects.Reset();
		}

		public static Texture2D Apply(Texture2D maintex)
		{
			Effect effect = ContentStore.Effects.paradoxwarp;
			if (stage == Stage.NotRunning)
			{
				return maintex;
			}

			// GetNext switches to the other of two targets, so the output is drawn into a
			// different target from the one last handed out.
			RenderTarget2D rendertarget = RenderTargets.GetNext;

			Global.graphics.GraphicsDevice.SetRenderTarget(rendertarget);

			effect.CurrentTechnique = effect.Techniques["ParadoxWarp"];
			effect.Parameters["MagnifySize"].SetValue(magnify);
			effect.Parameters["TwistFactor"].SetValue(twist);
			effect.Parameters["Texture"].SetValue(maintex);
			effect.CurrentTechnique.Passes[0].Apply();
			ScreenBuffer.Render();

			// Restores the back buffer as the target so the returned render target can be sampled.
			Global.graphics.GraphicsDevice.SetRenderTarget(null);

			return rendertarget;
		}


 		enum Stage
		{
			NotRunning, Initial, BounceBack
		}
	}
}

/*
 * Collects up to 32 circle lights and 32 strip lights per frame in map coordinates, then draws
 * them in one full-screen pass of a lighting shader whose output is multiplied into the existing
 * frame. Init builds the screen grid mesh and must run first. ResetLights clears the slots, and
 * AddCircleLight and AddStripLight fill them while skipping lights that cannot reach the screen.
 * Render uploads every slot together with the map positions of the four screen corners.
 */
namespace Gateways {
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Media;


	static class Effect_Lighting {
		const int GRID_SIZE = 8;

		const float LIGHTEST_LIGHT = 0.2f;
		const float DARKEST_LIGHT = 0.8f;

		static Effect effect;
		static BlendState blend;
		static VertexBuffer vertbuffer;
		static IndexBuffer indexbuffer;
		static int numverts;
		static int numindices;

		/// <summary>
		/// These are parallel arrays: index n in each one describes the same light. Render uploads
		/// all 32 slots, so zeroing in ResetLights is what keeps stale entries out.
		/// </summary>
		static Vector4[] circles = new Vector4[32];
		static Vector3[] circlescolor = new Vector3[32];
		static Vector4[] stripspos = new Vector4[32];
		static Vector4[] stripsinfo = new Vector4[32];
		static Vector3[] stripscolor = new Vector3[32];

		static int circlenext;
		static int stripnext;


		public static void Init() {
			effect = ContentStore.Effects.lighting;

			// DestinationColor against Zero makes the result the shader output times what is
			// already on screen, so this pass scales the frame drawn before it.
			blend = new BlendState();
			blend.ColorSourceBlend = Blend.DestinationColor;
			blend.ColorDestinationBlend = Blend.Zero;

			// Splits the screen into GRID_SIZE-pixel cells. At 1280x720 that gives 160x90 cells,
			// 161x91 = 14651 vertices and 86400 indices, which fits 16-bit indices.
			int w = Global.screenWidth / GRID_SIZE;
			int h = Global.screenHeight / GRID_SIZE;

			VertexPositionTexture[] verts = new VertexPositionTexture[(w+1) * (h+1)];
			short[] inds = new short[w * h * 2 * 3];
			for (int y=0; y<=h; y++) {
				for (int x=0; x<=w; x++) {
					int n = y * (w + 1) + x;
					// Positions are written straight into clip space with y flipped so row 0 is
					// the top, and texture coordinates run 0 to 1 over the same grid.
					verts[n].Position.X = -1.0f + 2.0f * (float)x / (float)w;
					verts[n].Position.Y =  1.0f - 2.0f * (float)y / (float)h;
					verts[n].TextureCoordinate.X = (float)x / (float)w;
					verts[n].TextureCoordinate.Y = (float)y / (float)h;
				}
			}

			for (int y=0; y<h; y++) {
				for (int x=0; x<w; x++) {
					// Each cell gets two triangles, (TL, TR, BR) and (TL, BR, BL), at six indices
					// starting from 6 times the cell number.
					int n = 6 * (y * w + x);
					inds[n+0] = (short)(y * (w + 1) + x);
					inds[n+1] = (short)(y * (w + 1) + x + 1);
					inds[n+2] = (short)((y + 1) * (w + 1) + x + 1);
					inds[n+3] = (short)(y * (w + 1) + x);
					inds[n+4] = (short)((y + 1) * (w + 1) + x + 1);
					inds[n+5] = (short)((y + 1) * (w + 1) + x);
				}
			}

			numverts = verts.Length;
			numindices = inds.Length;

			vertbuffer = new VertexBuffer(Global.graphics.GraphicsDevice, typeof(VertexPositionTexture), verts.Length, BufferUsage.WriteOnly);
			vertbuffer.SetData(verts);
			indexbuffer = new IndexBuffer(Global.graphics.GraphicsDevice, IndexElementSize.SixteenBits, inds.Length, BufferUsage.WriteOnly);
			indexbuffer.SetData(inds);
		}


		public static void ResetLights() {
			circlenext = 0;
			stripnext = 0;
			// Positions and strip info are zeroed so slots filled in an earlier frame are not
			// uploaded again; colours are left as they were.
			for (int i=0; i<circles.Length; i++) {
				circles[i] = Vector4.Zero;
			}
			for (int i=0; i<stripspos.Length; i++) {
				stripspos[i] = Vector4.Zero;
				stripsinfo[i] = Vector4.Zero;
			}
		}


		public static void AddCircleLight(Map.Mapping mapping, Vector pos, float strength, Color color) {
			// Once all slots are full, further lights are dropped, so the first 32 added in a
			// frame win.
			if (circlenext == circles.Length) {
				return;
			}

			Vector2 screenpos = mapping.MapToScreen(pos, false);
			// The strength becomes a screen radius through the mapping scale. The light is dropped
			// when that circle lies wholly beyond any screen edge, but the stored values stay in
			// map units.
			float mapradius = strength * (mapping.Scale / 2048f);

			if (screenpos.X + mapradius < 0) {
				return;
			}
			if (screenpos.X - mapradius > Global.screenWidth) {
				return;
			}
			if (screenpos.Y + mapradius < 0) {
				return;
			}
			if (screenpos.Y - mapradius > Global.screenHeight) {
				return;
			}

			Vector4 light = new Vector4((float)pos.x, (float)pos.y, strength, 0);
			circles[circlenext] = light;
			circlescolor[circlenext] = color.ToVector3();
			circlenext++;
		}


		public static void AddStripLight(Map.Mapping mapping, Vector pos0, Vector pos1, float angle, float spread, float diffuse, float strength, Color color) {
			if (stripnext == stripspos.Length) {
				return;
			}

			float screenangle = angle + mapping.Angle;
			Vector2 screenpos0 = mapping.MapToScreen(pos0, false);
			Vector2 screenpos1 = mapping.MapToScreen(pos1, false);

			// Each test drops the strip only when both end points lie beyond the same screen edge
			// and both edges of its spread fall in that edge's angle range. The spread edges are
			// angle ± spread, turned into screen terms and wrapped to [-π, π].
			if (screenpos0.Y > Global.screenHeight && screenpos1.Y > Global.screenHeight && AngleWithin(MathHelper.WrapAngle(screenangle - spread), +MathHelper.PiOver2, +MathHelper.Pi) && AngleWithin(MathHelper.WrapAngle(screenangle + spread), -MathHelper.Pi, -MathHelper.PiOver2)) {
				return;
			}
			if (screenpos0.Y < 0 && screenpos1.Y < 0 && AngleWithin(MathHelper.WrapAngle(screenangle - spread), -MathHelper.PiOver2, +MathHelper.PiOver2) && AngleWithin(MathHelper.WrapAngle(screenangle + spread), -MathHelper.PiOver2, +MathHelper.PiOver2)) {
				return;
			}
			if (screenpos0.X > Global.screenWidth && screenpos1.X > Global.screenWidth && AngleWithin(MathHelper.WrapAngle(screenangle - spread), 0, +MathHelper.Pi) && AngleWithin(MathHelper.WrapAngle(screenangle + spread), 0, +MathHelper.Pi)) {
				return;
			}
			if (screenpos0.X < 0 && screenpos1.X < 0 && AngleWithin(MathHelper.WrapAngle(screenangle - spread), -MathHelper.Pi, 0) && AngleWithin(MathHelper.WrapAngle(screenangle + spread), -MathHelper.Pi, 0)) {
				return;
			}

			stripspos[stripnext] = new Vector4((float)pos0.x, (float)pos0.y, (float)pos1.x, (float)pos1.y);
			stripsinfo[stripnext] = new Vector4(angle, spread, diffuse, strength);
			stripscolor[stripnext] = color.ToVector3();
			stripnext++;
		}


		static bool AngleWithin(float angle, float min, float max) {
			return (angle >= min) && (angle <= max);
		}


		public static void Render(Map.Mapping mapping, float ambient) {
			Vector maptl = mapping.ScreenToMap(Vector2.Zero);
			Vector maptr = mapping.ScreenToMap(new Vector2(Global.screenWidth, 0));
			Vector mapbl = mapping.ScreenToMap(new Vector2(0, Global.screenHeight));
			Vector mapbr = mapping.ScreenToMap(new Vector2(Global.screenWidth, Global.screenHeight));

			effect.Parameters["Circles"].SetValue(circles);
			effect.Parameters["CirclesColor"].SetValue(circlescolor);
			effect.Parameters["StripsPos"].SetValue(stripspos);
			effect.Parameters["StripsInfo"].SetValue(stripsinfo);
			effect.Parameters["StripsColor"].SetValue(stripscolor);
			effect.Parameters["TL"].SetValue(new Vector2((float)maptl.x, (float)maptl.y));
			effect.Parameters["TR"].SetValue(new Vector2((float)maptr.x, (float)maptr.y));
			effect.Parameters["BL"].SetValue(new Vector2((float)mapbl.x, (float)mapbl.y));
			effect.Parameters["BR"].SetValue(new Vector2((float)mapbr.x, (float)mapbr.y));
			// Maps ambient linearly between the two constants, so 0 gives 0.2 and 1 gives 0.8.
			effect.Parameters["Ambient"].SetValue(LIGHTEST_LIGHT + ambient * (DARKEST_LIGHT - LIGHTEST_LIGHT));

			Global.graphics.GraphicsDevice.SetVertexBuffer(vertbuffer);
			Global.graphics.GraphicsDevice.Indices = indexbuffer;
			Global.graphics.GraphicsDevice.BlendState = blend;
			foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
				pass.Apply();
				Global.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numverts, 0, numindices / 3);
			}
			// Restores alpha blending so later sprite drawing is not multiplied into the frame.
			Global.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
		}
	}
}

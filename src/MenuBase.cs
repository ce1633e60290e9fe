/*
 * Menu screens drawn on a tilted blackboard panel that springs into place. A subclass calls Init
 * in its constructor to build the panel. Start resets the tilt and squash. Each frame, Update
 * advances the spring and returns an Action that tells the caller whether to stay or switch menus.
 * Draw paints the panel, and subclasses then place text and textures relative to the panel centre.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gateways
{
	abstract class MenuBase
	{
		public MenuBase()
		{
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
		}

		/// <summary>
		/// Must run before Start, Update or Draw, because backing stays null until this call; the
		/// constructor only creates the sprite batch.
		/// </summary>
		protected void Init(Vector2 size)
		{
			backing = BackingBox.FitToPixels(ContentStore.Title.blackboardborder, size);
			backing.BackTex = ContentStore.Title.blackboard;
		}

		public virtual void Start()
		{
			NewAngle();
			bounce = 1.2f;
			bouncevec = 0;
			backing.Scale = new Vector2(bounce, 2 - bounce);
		}

		protected void NewAngle()
		{
			backing.NewAngle();
		}

		/// <summary>
		/// Offsets are unscaled menu units above or below the panel centre. This overload tests
		/// only a vertical band, and it also requires the cursor to be over the panel, which the
		/// rectangle overload does not check.
		/// </summary>
		protected bool MouseOver(float topoffset, float bottomoffset)
		{
			float top, bottom;
			top = backing.Centre.Y + topoffset * Global.ScreenScaleF;
			bottom = backing.Centre.Y + bottomoffset * Global.ScreenScaleF;
			return backing.MouseOver && Input.MousePos.Y >= top && Input.MousePos.Y < bottom;
		}

		protected bool MouseOver(Vector2 tl, Vector2 br)
		{
			Vector2 screentl, screenbr;
			screentl = backing.Centre + tl * Global.ScreenScaleF;
			screenbr = backing.Centre + br * Global.ScreenScaleF;
			return Input.MousePos.X > screentl.X && Input.MousePos.Y > screentl.Y &&
				Input.MousePos.X < screenbr.X && Input.MousePos.Y < screenbr.Y;
		}

		public struct Action
		{
			public enum Type
			{
				None,
				NewMenu,
				BuyGame,
				Yes,
				No,
				Quit
			}

			public Type type;
			public MenuBase newmenu;

			public Action(Type type, MenuBase newmenu = null)
			{
				this.type = type;
				this.newmenu = newmenu;
			}
		}

		/// <summary>
		/// This is a damped spring toward 1, and the width and height scales always sum to 2.
		/// Starting from 1.2 with no velocity, the first call leaves velocity at -0.016 and the
		/// second gives a bounce of 1.184.
		/// </summary>
		public virtual Action Update()
		{
			backing.Update();
			backing.Scale = new Vector2(bounce, 2 - bounce);
			bounce += bouncevec;
			bouncevec += (1 - bounce) / 10;
			bouncevec *= 0.8f;
			return new Action(Action.Type.None, null);
		}

		public virtual void Draw()
		{
			batch.Begin();
			backing.Draw(batch);
			batch.End();
		}

		protected void DrawText(string text, Vector2 offset, Color color, float scale, TextMan.DrawFlags flags)
		{
			backing.DrawText(batch, text, offset, color, scale, flags);
		}

		protected void DrawText(string text, Vector2 offset, TextMan.DrawFlags flags = TextMan.DrawFlags.None, float scale = 0.4f)
		{
			DrawText(text, offset, Color.White, scale, flags);
		}

		protected void DrawTex(GameTex tex, Vector2 offset, Color color, Vector2 origin, float scale = 1)
		{
			backing.DrawTex(batch, tex, offset, color, origin, scale);
		}

		protected SpriteBatch batch;

		BackingBox backing;
		float bounce;
		float bouncevec;
	}
}

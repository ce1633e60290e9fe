/*
 * Wraps a texture together with an optional source rectangle, so that a whole image and a frame
 * cut from a sprite sheet can be sized, read and drawn the same way. Each size,
 * texture-coordinate, pixel-reading and drawing member checks the rectangle first. When the
 * rectangle is null, which the one-argument constructor sets, these members fall back to the full
 * texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gateways
{
	class GameTex
	{
		private Texture2D tex;
		private Rectangle? srcrect;

		public Texture2D Tex
		{
			get
			{
				return tex;
			}
		}

		public Rectangle? Rect
		{
			get
			{
				return srcrect;
			}
		}

		/// <summary>
		/// Normalised top-left of the region: a rectangle at X 32 in a 128-wide texture gives x =
		/// 0.25. With no rectangle the result is (0,0).
		/// </summary>
		public Vector2 TexCoordTL
		{
			get
			{
				if(srcrect.HasValue)
				{
					float x = (float)srcrect.Value.Left / (float)tex.Width;
					float y = (float)srcrect.Value.Top / (float)tex.Height;
					return new Vector2(x, y);
				}
				return Vector2.Zero;
			}
		}

		/// <summary>
		/// The same rectangle, 16 wide, ends at 48, giving x = 0.375. With no rectangle the result
		/// is (1,1).
		/// </summary>
		public Vector2 TexCoordBR
		{
			get
			{
				if(srcrect.HasValue)
				{
					float x = (float)srcrect.Value.Right / (float)tex.Width;
					float y = (float)srcrect.Value.Bottom / (float)tex.Height;
					return new Vector2(x, y);
				}
				return Vector2.One;
			}
		}

		public GameTex(Texture2D texture)
		{
			tex = texture;
			srcrect = null;
		}

		public GameTex(Texture2D texture, Rectangle srcrect)
		{
			tex = texture;
			this.srcrect = srcrect;
		}

		/// <summary>
		/// The caller allocates data, which must hold at least Width × Height colours. For a
		/// region, the whole texture is read, then each region pixel is copied from index (Top + y)
		/// × texture width + Left + x.
		/// </summary>
		public void GetData(ref Color[] data)
		{
			if(srcrect == null)
			{
				tex.GetData<Color>(data);
				return;
			}
			Color[] fulldata = new Color[tex.Width * tex.Height];
			tex.GetData<Color>(fulldata);
			for(int y = 0; y < srcrect.Value.Height; y++)
			{
				for(int x = 0; x < srcrect.Value.Width; x++)
				{
					Color col = fulldata[(srcrect.Value.Top + y) * tex.Width + srcrect.Value.Left + x];
					data[y * srcrect.Value.Width + x] = col;
				}
			}
		}

		public int Width
		{
			get
			{
				if(srcrect.HasValue)
					return srcrect.Value.Width;
				return tex.Width;
			}
		}
		public int Height
		{
			get
			{
				if(srcrect.HasValue)
					return srcrect.Value.Height;
				return tex.Height;
			}
		}
		public Vector2 Size
		{
			get
			{
				return new Vector2(Width, Height);
			}
		}
		/// <summary>
		/// Uses integer division: a 5-pixel width gives 2, not 2.5.
		/// </summary>
		public Vector2 Centre
		{
			get
			{
				return new Vector2(Width / 2, Height / 2);
			}
		}

		public void Draw(SpriteBatch batch, Vector2 pos, Color color)
		{
			batch.Draw(tex, pos, srcrect, color);
		}

		public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 origin, float scale, SpriteEffects effect = SpriteEffects.None, float depth = 0)
		{
			batch.Draw(tex, pos, srcrect, color, angle, origin, scale, effect, depth);
		}

		public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 origin, Vector2 scale, SpriteEffects effect, float depth)
		{
			batch.Draw(tex, pos, srcrect, color, angle, origin, scale, effect, depth);
		}

		/// <summary>
		/// tl and br are fractions of the region: tl (0,0) with br (0.5,1) on a 64×32 region draws
		/// its left 32×32. Offsets and sizes are truncated to whole pixels.
		/// </summary>
		public void Draw(SpriteBatch batch, Vector2 pos, Vector2 tl, Vector2 br, Color color)
		{
			Rectangle baserect;
			if(srcrect.HasValue)
				baserect = srcrect.Value;
			else
				baserect = new Rectangle(0, 0, tex.Width, tex.Height);
			Rectangle use = new Rectangle((int)(baserect.X + baserect.Width * tl.X), (int)(baserect.Y + baserect.Height * tl.Y), (int)(baserect.Width * (br.X - tl.X)), (int)(baserect.Height * (br.Y - tl.Y)));
			batch.Draw(tex, pos, use, color);
		}
	}
}

/*
 * Builds a fixed list of GameTex frames that all share one sprite-sheet texture, each with its own
 * source rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gateways
{
	class SpriteSheetAnimation
	{
		private GameTex[] list;

		public SpriteSheetAnimation(SpriteSheetRuntime.SpriteSheet sheet, string name, int frames)
		{
			// Only name + 00 is looked up; the other frames are the following indices, so the
			// sheet must store them consecutively.
			int start = sheet.GetIndex(name + "00");
			list = new GameTex[frames];
			for(int i = 0; i < frames; i++)
				list[i] = new GameTex(sheet.Texture, sheet.SourceRectangle(start + i));
		}

		public int Length
		{
			get
			{
				return list.Length;
			}
		}

		public GameTex this[int frame]
		{
			get
			{
				return list[frame];
			}
		}
	}
}

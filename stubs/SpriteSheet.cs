// Stand-in for SpriteSheetRuntime, the runtime of the XNA SpriteSheet sample: an outside library
// that no package registry serves. A sheet is one texture with named sprite rectangles, numbered in
// the order the content file lists them. Written from the game's callers.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        readonly List<Rectangle> rectangles = new List<Rectangle>();
        readonly Dictionary<string, int> indices = new Dictionary<string, int>();

        public Texture2D Texture { get; internal set; }

        public Rectangle SourceRectangle(int index)
        {
            return rectangles[index];
        }

        public Rectangle SourceRectangle(string name)
        {
            return rectangles[GetIndex(name)];
        }

        public int GetIndex(string name)
        {
            return indices[name];
        }

        internal void Add(string name, Rectangle rectangle)
        {
            indices.Add(name, rectangles.Count);
            rectangles.Add(rectangle);
        }
    }

    /// <summary>
    /// Reads a sheet: its texture, then a count and, for each sprite, its name and rectangle.
    /// </summary>
    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            SpriteSheet sheet = new SpriteSheet { Texture = input.ReadObject<Texture2D>() };
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
                sheet.Add(input.ReadString(), new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));
            return sheet;
        }
    }
}

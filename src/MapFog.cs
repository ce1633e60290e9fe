using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	/// <summary>
	/// Coarse fog grid, one cell per FOG_AREA tiles, drawn with corner pieces chosen by
	/// neighbouring cells.
	/// </summary>
	class MapFog
	{
		public const int FOG_AREA = 16;	// in tiles, must be at least 2

		public enum Corner { TopLeft, TopRight, BottomLeft, BottomRight }


		SpriteBatch batch;
		bool[,] fog;


		public MapFog()
		{
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
			fog = new bool[Global.map_hard.WIDTH / FOG_AREA, Global.map_hard.HEIGHT / FOG_AREA];
		}

		public bool this[int x, int y]
		{
			set
			{
				// update fog regions with tile distance from region: 
				for (int i = -1; i <= 1; i++)
				{
					for (int j = -1; j <= 1; j++)
					{
						// Sets the cell holding the tile and its eight neighbours that lie on the
						// grid.
						if (OnGrid(x / FOG_AREA + j, y / FOG_AREA + i))
							fog[x / FOG_AREA + j, y / FOG_AREA + i] = value;
					}
				}
			}
		}

		public void Render(Map.Mapping mapping, Vector tl, Vector br)
		{
			batch.Begin();

			// loop through all tiles inside bounding box and render each corner that's not covered up
			for (int y = tl.MainY / FOG_AREA; y <= br.MainY / FOG_AREA; y++)
			{
				for (int x = tl.MainX / FOG_AREA; x <= br.MainX / FOG_AREA; x++)
				{
					// Cells on the grid edge are still drawn; TileId counts their neighbours
					// beyond the edge as unexplored.
					if (OnGrid(x, y))
					{
						RenderTile(mapping, x, y, Corner.TopLeft);
						RenderTile(mapping, x, y, Corner.TopRight);
						RenderTile(mapping, x, y, Corner.BottomLeft);
						RenderTile(mapping, x, y, Corner.BottomRight);
					}
				}
			}

			batch.End();
		}

		void RenderTile(Map.Mapping mapping, int x, int y, Corner corner)
		{
			int tile = TileId(x, y, corner);
			if(tile == -1) { return; }

			// work out rendering info for this tile/corner
			Vector pos = new Vector(x * FOG_AREA << 16, y * FOG_AREA << 16);
			SpriteEffects effect = SpriteEffects.None;
			switch (corner)
			{
				case Corner.TopRight:
					pos.x += FOG_AREA * 65536 / 2;
					effect = SpriteEffects.FlipHorizontally;
					break;
				case Corner.BottomLeft:
					pos.y += FOG_AREA * 65536 / 2;
					effect = SpriteEffects.FlipVertically;
					break;
				case Corner.BottomRight:
					pos.x += FOG_AREA * 65536 / 2;
					pos.y += FOG_AREA * 65536 / 2;
					effect = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
					break;
			}

			Texture2D texture = ContentStore.Map.mapmask.Texture;
			Vector2 screen = mapping.MapToScreen(pos, false);
			Microsoft.Xna.Framework.Rectangle rect = ContentStore.Map.mapmask.SourceRectangle(tile);

			// Each corner sprite fills half a cell, so the scale assumes a mask frame of FOG_AREA
			// * 2 pixels.
			batch.Draw(texture, screen, rect, Color.White, mapping.Angle, Vector2.Zero, mapping.Scale / 32768f, effect, 0.0f);
		}


		bool OnGrid(int x, int y)
		{
			return x >= 0 && x < fog.GetLength(0) && y >= 0 && y < fog.GetLength(1);
		}

		/// <summary>
		/// A neighbour beyond the grid counts as unexplored.
		/// </summary>
		bool Fog(int x, int y)
		{
			return OnGrid(x, y) && fog[x, y];
		}

		int TileId(int x, int y, Corner corner)
		{
			int value = 0;

			if (!fog[x, y]) { return value; }

			// Corner mask bits: 1 is the vertical side, 2 the diagonal, 4 the horizontal side; 0
			// to 7 selects the mask frame.
			int value_side1 = 1 << 0;
			int value_side2 = 1 << 2;
			int value_diagonal = 1 << 1;
			switch (corner)
			{
				case Corner.TopLeft:
					if (!Fog(x, y - 1))
					{
						value |= value_side1;
					}
					if (!Fog(x - 1, y - 1))
					{
						value |= value_diagonal;
					}
					if (!Fog(x - 1, y))
					{
						value |= value_side2;
					}
					break;
				case Corner.TopRight:
					if (!Fog(x, y - 1))
					{
						value |= value_side1;
					}
					if (!Fog(x + 1, y - 1))
					{
						value |= value_diagonal;
					}
					if (!Fog(x + 1, y))
					{
						value |= value_side2;
					}
					break;
				case Corner.BottomLeft:
					if (!Fog(x, y + 1))
					{
						value |= value_side1;
					}
					if (!Fog(x - 1, y + 1))
					{
						value |= value_diagonal;
					}
					if (!Fog(x - 1, y))
					{
						value |= value_side2;
					}
					break;
				case Corner.BottomRight:
					if (!Fog(x, y + 1))
					{
						value |= value_side1;
					}
					if (!Fog(x + 1, y + 1))
					{
						value |= value_diagonal;
					}
					if (!Fog(x + 1, y))
					{
						value |= value_side2;
					}
					break;
			}
            // A fogged corner with all neighbours fogged draws nothing; an unfogged cell returns 0
            // and draws frame 0.
            if (value == 0) { return -1; }
			return value;
		}

		public void Save(BinaryWriter writer)
		{
			// for simplicity, we save a 2D array so the format doesn't depend on the FOG_AREA value
			for (int y = 0; y < fog.GetLength(1); y++)
			{
				for (int x = 0; x < fog.GetLength(0); x++)
				{
					writer.Write(fog[x, y]);
				}
			}
		}

		public void Load(BinaryReader reader)
		{
			for (int y = 0; y < fog.GetLength(1); y++)
			{
				for (int x = 0; x < fog.GetLength(0); x++)
				{
					fog[x, y] = reader.ReadBoolean();
				}
			}
		}
	}
}

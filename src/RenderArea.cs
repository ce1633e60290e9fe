/*
 * Holds one block of textured map geometry read from a binary stream as quads of four vertices,
 * which can be extended with extra primitives and is then moved into GPU buffers for drawing. The
 * calls must go in order: Load through the constructor, then CreateDropShadow and AddPrims while
 * the lists exist, then CreateBuffers, which drops the lists, and only then Render.
 */
namespace Gateways {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;


	class RenderArea {
		public const int DROP_SHADOW_SIZE = 20;

		List<VertexPositionTexture> vertices;
		List<short> indices;
		VertexBuffer vertexbuffer;
		IndexBuffer indexbuffer;
		int vertcount;


		public RenderArea(BinaryReader reader) {
			Load(reader);
		}


		public void Render() {
			if (vertcount == 0) {
				return;
			}
			Global.graphics.GraphicsDevice.SetVertexBuffer(vertexbuffer);
			Global.graphics.GraphicsDevice.Indices = indexbuffer;
			// Draws vertcount / 2 triangles, the count for quads of four vertices with two
			// triangles each.
			Global.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertcount, 0, vertcount / 2);
		}


		void Load(BinaryReader reader) {
			// The stream holds a vertex count, then x, y, u, v floats per vertex, then an index
			// count and that many 16-bit indices.
			vertcount = reader.ReadInt32();

			vertices = new List<VertexPositionTexture>(vertcount);
			for (int v=0; v<vertcount; v++) {
				float x = reader.ReadSingle();
				float y = reader.ReadSingle();
				float u = reader.ReadSingle();
				float w = reader.ReadSingle();
				VertexPositionTexture vert = new VertexPositionTexture();
				vert.Position = new Vector3(x, y, 0);
				vert.TextureCoordinate = new Vector2(u, w);
				vertices.Add(vert);
			}

			int indcount = reader.ReadInt32();
			indices = new List<short>(indcount);
			for (int i=0; i<indcount; i++) {
				indices.Add(reader.ReadInt16());
			}
		}


		public void CreateDropShadow(out List<VertexPositionTexture> shadowvertices, out List<short> shadowindices) {
			shadowvertices = new List<VertexPositionTexture>();
			shadowindices = new List<short>();

			// Walks the vertices four at a time and tests only the first texture coordinate of
			// each quad. A wall quad is copied, shifted by DROP_SHADOW_SIZE on both axes, with
			// every texture coordinate set to the texel (200, 1648).
			for (int i=0; i<vertices.Count; i+=4) {
				if (IsWallTex(vertices[i].TextureCoordinate)) {
					int shadowstart = shadowvertices.Count;
					for (int j=0; j<4; j++) {
						VertexPositionTexture newshadowvert = vertices[i + j];
						newshadowvert.Position += new Vector3(DROP_SHADOW_SIZE, DROP_SHADOW_SIZE, 0);
						newshadowvert.TextureCoordinate = new Vector2(200 / MapTexSize, 1648 / MapTexSize);
						shadowvertices.Add(newshadowvert);
					}
					// Inserting at the front puts each new quad's triangles (0,1,2) and (2,1,3)
					// ahead of those from earlier quads, so shadow indices end up in reverse quad
					// order.
					shadowindices.Insert(0, (short)(shadowstart + 0));
					shadowindices.Insert(1, (short)(shadowstart + 1));
					shadowindices.Insert(2, (short)(shadowstart + 2));
					shadowindices.Insert(3, (short)(shadowstart + 2));
					shadowindices.Insert(4, (short)(shadowstart + 1));
					shadowindices.Insert(5, (short)(shadowstart + 3));
				}
			}
		}


		bool IsWallTex(Vector2 coord) {
			// True for coordinates in the top-left 520x520 texels or at or beyond (1528, 1008);
			// both axes are divided by the map texture's width.
			return (coord.X < 520 / MapTexSize) && (coord.Y < 520 / MapTexSize) || (coord.X >= 1528 / MapTexSize) && (coord.Y >= 1008 / MapTexSize);
		}


		public void AddPrims(List<VertexPositionTexture> newvertices, List<short> newindices) {
			// Incoming indices are relative to newvertices, so each is shifted by the existing
			// vertex count as it is appended.
			short first = (short)vertices.Count;
			for (int i=0; i<newvertices.Count; i++) {
				vertices.Add(newvertices[i]);
			}
			for (int i=0; i<newindices.Count; i++) {
				indices.Add((short)(newindices[i] + first));
			}
		}


		public void CreateBuffers() {
			// Create buffers and then clear out list
			if (vertices.Count == 0) {
				return;
			}

			VertexPositionTexture[] verts = vertices.ToArray();

			// Hack some verts to avoid that pesky 0 == -0 bug
			for (int i=0; i<verts.Length; i++) {
				if (verts[i].Position.X == 0) {
					verts[i].Position.X = -1;
				}
				if (verts[i].Position.Y == 0) {
					verts[i].Position.Y = -1;
				}
			}

			vertexbuffer = new VertexBuffer(Global.graphics.GraphicsDevice, typeof(VertexPositionTexture), verts.Length, BufferUsage.WriteOnly);
			vertexbuffer.SetData(verts);
			indexbuffer = new IndexBuffer(Global.graphics.GraphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.WriteOnly);
			indexbuffer.SetData(indices.ToArray());
			vertcount = vertices.Count;

			vertices = null;
			indices = null;
		}


		float MapTexSize {
			get { return ContentStore.Map.map[0].Width; }
		}
	}
}

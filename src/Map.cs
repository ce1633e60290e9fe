/*
 * Loads a tile level from a binary stream and keeps two views of it: a grid of tile types for
 * physics and gate placement, and grids of background and foreground RenderArea blocks for
 * drawing. Positions are fixed-point Vectors whose high 16 bits are the tile index, so a tile
 * coordinate shifted left by 16 is that tile's top-left edge. Collision, wall push-out, tile-type
 * tests, gate checks and the ray cast all read the tile array through IsSquareType, IsSquareSolid
 * or CollideSolid, where coordinates outside the map never match. The nested Mapping camera
 * converts between map and screen space and supplies the view matrix Render uses, and CreatePoster
 * draws each area offscreen and saves it as a PNG.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace Gateways
{
  class Map
  {
    /// <summary>
    /// Measured in tiles, set to the area counts times AREASIZE; every tile lookup is bounded by
    /// these.
    /// </summary>
    public int WIDTH;
    public int HEIGHT;

    public const int AREASIZE = 32;
    /// <summary>
    /// One tile spans 1 &lt;&lt; 16 = 65536 position units, and 65536 / PIXELSIZE = 32 pixels,
    /// which matches TILE_SIZE.
    /// </summary>
    public const int TILE_SIZE = 32;
    public const int PIXELSIZE = 2048; // Corresponds to 1 pixel in the view

    /// <summary>
    /// Tile bytes are cast straight from the stream, so stored values follow this order: Empty 0,
    /// Solid 1, SolidNoGate 2, Deadly 3, SmallSpace 4, End 5.
    /// </summary>
    enum TileType
    {
      Empty = 0,
      Solid,
      SolidNoGate,
      Deadly,
      SmallSpace,
      End
    }

    TileType[,] map;

    /// <summary>
    /// One RenderArea per AREASIZE by AREASIZE block of tiles, indexed [areaX, areaY].
    /// </summary>
    RenderArea[,] background;
    RenderArea[,] foreground;

    SpriteBatch batch;

    Effect mapeffect;

    /// <summary>
    /// When false, SmallSpace tiles do not block movement in CollideSolid.
    /// </summary>
    public bool smallspacesolid;

    /// <summary>
    /// A rectangle in tile coordinates whose tiles CollideSolid ignores; null turns the exclusion
    /// off.
    /// </summary>
    Rectangle? excludearea = null;

    RenderTarget2D postertex;

    /// <summary>
    /// Stream layout: area width and height as Int32, then for each area row by row a background
    /// and then a foreground RenderArea, then WIDTH*HEIGHT tile bytes with x varying fastest.
    /// Example: 2 by 3 areas gives WIDTH 64, HEIGHT 96 and 6144 tile bytes.
    /// </summary>
    public Map(BinaryReader reader)
    {
      batch = new SpriteBatch(Global.graphics.GraphicsDevice);
      int areawidth = reader.ReadInt32();
      int areaheight = reader.ReadInt32();

      WIDTH = areawidth * AREASIZE;
      HEIGHT = areaheight * AREASIZE;
      
      background = new RenderArea[areawidth, areaheight];
      foreground = new RenderArea[areawidth, areaheight];

      for (int y = 0; y < foreground.GetLength(1); y++)
      {
        for (int x = 0; x < foreground.GetLength(0); x++)
        {
          background[x, y] = new RenderArea(reader);
          foreground[x, y] = new RenderArea(reader);

          List<VertexPositionTexture> shadowverts;
          List<short> shadowprim;
          // The drop shadow built from the foreground is added to the same area's background
          // before CreateBuffers is called on it, so the shadow belongs to the background layer.
          foreground[x, y].CreateDropShadow(out shadowverts, out shadowprim);
          background[x, y].AddPrims(shadowverts, shadowprim);

          background[x, y].CreateBuffers();
          foreground[x, y].CreateBuffers();
        }
      }

      map = new TileType[WIDTH, HEIGHT];
      for (int y = 0; y < map.GetLength(1); y++)
      {
        for (int x = 0; x < map.GetLength(0); x++)
        {
          map[x, y] = (TileType)reader.ReadByte();
        }
      }

      // Must follow the tile read because it overwrites two entries of the array.
      UpdateDemoState();

      mapeffect = ContentStore.Effects.map;
      mapeffect.CurrentTechnique = mapeffect.Techniques["MapRender"];
    }

    /// <summary>
    /// Switches two fixed tiles between SolidNoGate and Empty according to trial mode, and can be
    /// called again when the mode changes. It indexes directly, so the map must be at least 756 by
    /// 533 tiles.
    /// </summary>
    public void UpdateDemoState()
    {
      if (Global.IsTrialMode)
      {
        map[755, 531] = TileType.SolidNoGate;
        map[755, 532] = TileType.SolidNoGate;
      }
      else
      {
        map[755, 531] = TileType.Empty;
        map[755, 532] = TileType.Empty;
      }
    }
    
    /// <summary>
    /// OnWall and HasPadding are cleared independently; a position is Valid only if both bits
    /// survive.
    /// </summary>
    [Flags]
    public enum ValidGatePosFlags
    {
      None = 0,
      OnWall = 1,
      HasPadding = 2,
      Valid = OnWall | HasPadding
    }

    /// <summary>
    /// Starting one tile before the gate's start along gate.Dirn, that tile and the tile just past
    /// the gate's end must be solid or HasPadding is cleared. Each covered tile must be solid (else
    /// OnWall is cleared) and not SolidNoGate (else HasPadding is cleared). Then the row one step
    /// in the RotateLeft direction must be Empty or SmallSpace along the whole length, else OnWall
    /// is cleared.
    /// </summary>
    public ValidGatePosFlags ValidGatePosition(Gate gate)
    {
      ValidGatePosFlags flags = ValidGatePosFlags.Valid;

      int squarex, squarey;
      gate.GetTile(true, out squarex, out squarey);

      int x = squarex, y = squarey;
      Global.MoveInDirn(gate.Dirn, ref x, ref y, -1);
      if (!IsSquareSolid(x, y)) flags &= ~ValidGatePosFlags.HasPadding;
      
      // Returns from the tile before the start to the start tile.
      Global.MoveInDirn(gate.Dirn, ref x, ref y, 1);
      for (int i = 0; i < gate.Length; i++)
      {
        if (!IsSquareSolid(x, y)) flags &= ~ValidGatePosFlags.OnWall;
        if (IsSquareType(x, y, TileType.SolidNoGate)) flags &= ~ValidGatePosFlags.HasPadding;
        
        Global.MoveInDirn(gate.Dirn, ref x, ref y, 1);
      }

      if (!IsSquareSolid(x, y)) flags &= ~ValidGatePosFlags.HasPadding;

      x = squarex; y = squarey;
      Global.MoveInDirn(Global.RotateLeft(gate.Dirn), ref x, ref y, 1);
      for (int i = 0; i < gate.Length; i++)
      {
        if (!IsSquareType(x, y, TileType.Empty) && !IsSquareType(x, y, TileType.SmallSpace))
          flags &= ~ValidGatePosFlags.OnWall;

        Global.MoveInDirn(gate.Dirn, ref x, ref y, 1);
      }
      
      return flags;
    }

    public enum CollideType
    {
      None = 0,
      Wall = 1,
    }

    /// <summary>
    /// Scans the box's tiles in the order of travel and stops at the first tile CollideSolid
    /// accepts. newpos becomes that tile's near face: moving right, hitting tile 7 gives 7 &lt;&lt;
    /// 16 as the box's new right edge, while moving left gives (x + 1) &lt;&lt; 16 as its new left
    /// edge. With no hit, newpos is the current leading edge (pos + size for Right/Down, pos for
    /// Left/Up), and any other direction yields 0.
    /// </summary>
    public CollideType Collide(Vector pos, Vector size, Direction dirn, out int newpos)
    {
      CollideType collide = CollideType.None;

      int minx, maxx, miny, maxy;
      GetBoundTiles(pos, size, out minx, out maxx, out miny, out maxy);

      if (dirn == Direction.Right)
      {
        newpos = pos.x + size.x;
        for (int x = minx; x <= maxx; x++)
        {
          for (int y = miny; y <= maxy; y++)
          {
            if (CollideSolid(x, y))
            {              
              newpos = x << 16;
              return CollideType.Wall;
            }
          }
          if (collide != CollideType.None)
            return collide;          
        }

        return CollideType.None;
      }

      if (dirn == Direction.Left)
      {
        newpos = pos.x;
        for (int x = maxx; x >= minx; x--)
        {
          for (int y = miny; y <= maxy; y++)
          {
            if (CollideSolid(x, y))
            {              
              newpos = (x + 1) << 16;
              return CollideType.Wall;
            }
          }
          if (collide != CollideType.None)
            return collide;
        }

        return CollideType.None;
      }

      if (dirn == Direction.Down)
      {
        newpos = pos.y + size.y;
        for (int y = miny; y <= maxy; y++)
        {
          for (int x = minx; x <= maxx; x++)
          {
            if (CollideSolid(x, y))
            {              
              newpos = y << 16;
              return CollideType.Wall;
            }
          }
          if (collide != CollideType.None)
            return collide;
        }

        return CollideType.None;
      }

      if (dirn == Direction.Up)
      {
        newpos = pos.y;
        for (int y = maxy; y >= miny; y--)
        {
          for (int x = minx; x <= maxx; x++)
          {
            if (CollideSolid(x, y))
            {              
              newpos = (y + 1) << 16;
              return CollideType.Wall;
            }
          }
          if (collide != CollideType.None)
            return collide;
        }

        return CollideType.None;
      }

      newpos = 0;
      return CollideType.None;
    }

    /// <summary>
    /// hor true checks only x, false only y, and null checks both. The first pass walks inward from
    /// the low side and, for each consecutive blocked column, puts the box's left edge just past
    /// it; the second does the same from the high side using the right edge. Bounds are computed
    /// once before any move. Example: box over tiles 4..6 with only column 4 blocked gives pos.x =
    /// 5 &lt;&lt; 16.
    /// </summary>
    public bool MoveAwayFromWall(ref Vector pos, Vector size, bool? hor)
    {
      bool hit;
      bool retval = false;

      int minx, maxx, miny, maxy;
      GetBoundTiles(pos, size, out minx, out maxx, out miny, out maxy);

      if (hor == null || hor.Value == true)
      {
        // Horizontal
        for (int x = minx; x <= maxx; x++)
        {
          hit = false;
          for (int y = miny; y <= maxy; y++)
          {
            if (CollideSolid(x, y)) hit = retval = true;
          }
          if (!hit) break;
          pos.x = (x + 1) << 16;
        }

        for (int x = maxx; x >= minx; x--)
        {
          hit = false;
          for (int y = miny; y <= maxy; y++)
          {
            if (CollideSolid(x, y)) hit = retval = true;
          }
          if (!hit) break;
          pos.x = (x << 16) - size.x;
        }
      }

      if (hor == null || hor.Value == false)
      {
        // Vertical
        for (int y = miny; y <= maxy; y++)
        {
          hit = false;
          for (int x = minx; x <= maxx; x++)
          {
            if (CollideSolid(x, y)) hit = retval = true;
          }
          if (!hit) break;
          pos.y = (y + 1) << 16;
        }

        for (int y = maxy; y >= miny; y--)
        {
          hit = false;
          for (int x = minx; x <= maxx; x++)
          {
            if (CollideSolid(x, y)) hit = retval = true;
          }
          if (!hit) break;
          pos.y = (y << 16) - size.y;
        }
      }

      return retval;
    }

    /// <summary>
    /// Blocking tiles are everything except Empty, Deadly and (unless smallspacesolid) SmallSpace,
    /// and excluded tiles never block. So SolidNoGate and End block, while Deadly stays passable
    /// for InSpikes to detect.
    /// </summary>
    private bool CollideSolid(int x, int y)
    {
      if (WithinExclusion(x, y) || IsSquareType(x, y, TileType.Empty))
        return false;

      if (!smallspacesolid && IsSquareType(x, y, TileType.SmallSpace))
        return false;

      if (IsSquareType(x, y, TileType.Deadly))
        return false;

      return true;
    }

    public bool InSmallSpace(Vector pos, Vector size)
    {
      return InTileType(pos, size, TileType.SmallSpace);
    }

    public bool InSpikes(Vector pos, Vector size)
    {
      return InTileType(pos, size, TileType.Deadly);
    }

    /// <summary>
    /// True if any tile overlapped by the box, as GetBoundTiles defines it, has the given type.
    /// </summary>
    private bool InTileType(Vector pos, Vector size, TileType type)
    {
      int minx, maxx, miny, maxy;
      GetBoundTiles(pos, size, out minx, out maxx, out miny, out maxy);

      for (int x = minx; x <= maxx; x++)
      {
        for (int y = miny; y <= maxy; y++)
        {
          if (IsSquareType(x, y, type))
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Steps the ray from boundary to boundary until the tile beyond the crossing is Solid or
    /// SolidNoGate. hitpt is the crossing point and hitdirn names the face crossed. After wrapping,
    /// right holds for angles in [0, π) and up for |angle| &gt; π/2.
    /// </summary>
    public void LineOfSight(Vector pos, float angle, out Vector hitpt, out Direction hitdirn)
    {
      angle = MathHelper.WrapAngle(angle);
      bool right = (angle >= 0 && angle < MathHelper.Pi);
      bool up = (angle < -MathHelper.PiOver2 || angle > MathHelper.PiOver2);

      long? xchg = null, ychg = null;

      int squarex = pos.MainX, squarey = pos.MainY;

      hitdirn = Direction.None;

      // xchg is the x change per unit of y in 16.16 form, left null at ±π/2 where tan is
      // unbounded; ychg is the y change per unit of x, null at 0 and π.
      if (angle != -MathHelper.PiOver2 && angle != MathHelper.PiOver2)
        xchg = -(long)(Math.Tan(angle) * Vector.MAIN_SCALE);

      if (angle != 0 && angle != MathHelper.Pi)
        ychg = -(long)((1.0 / Math.Tan(angle)) * Vector.MAIN_SCALE);

      do
      {
        int nextx, nexty;

        // Moving toward smaller y, subtracting 1 before masking leaves a boundary the ray already
        // sits on. For example, y = 0x30000 gives 0x20000, while moving toward larger y gives
        // 0x40000.
        if (!up) nexty = (pos.y - 1) & ~0xffff;
        else nexty = (pos.y + Vector.MAIN_SCALE) & ~0xffff;

        if (!right)
          nextx = (pos.x - 1) & ~0xffff;
        else
          nextx = (pos.x + Vector.MAIN_SCALE) & ~0xffff;

        int fracx = pos.FractionX, fracy = pos.FractionY;

        // A fraction of 0 means the ray is on a boundary; when moving toward smaller y, it counts
        // as a full tile so the range test measures from the far edge.
        if (!up && fracy == 0) fracy = Vector.MAIN_SCALE;
        if (!right && fracx == 0) fracx = Vector.MAIN_SCALE;

        if (xchg != null)
        {
          // A 16.16 distance times a 16.16 slope has 32 fraction bits, so long avoids overflow and
          // >> 16 returns to 16.16. If the new x stays inside the current column, the horizontal
          // line is crossed first.
          long delta = (nexty - pos.y) * xchg.Value;
          int newx = fracx + (int)(delta >> 16);
          if (newx >= 0 && newx <= Vector.MAIN_SCALE)
          {
            pos.x += (int)(delta >> 16);
            pos.y = nexty;
            if (up)
            {
              // The tile beyond a crossed horizontal line is the new row when y grows and the row
              // above it when y shrinks.
              squarex = pos.MainX; squarey = pos.MainY;
              hitdirn = Direction.Down;
            }
            else
            {
              squarex = pos.MainX; squarey = pos.MainY - 1;
              hitdirn = Direction.Up;
            }
            continue;
          }
        }

        if (ychg != null)
        {
          long delta = (nextx - pos.x) * ychg.Value;
          int newy = fracy + (int)(delta >> 16);
          if (newy >= 0 && newy <= Vector.MAIN_SCALE)
          {
            pos.x = nextx;
            pos.y += (int)(delta >> 16);
            if (right)
            {
              squarex = pos.MainX; squarey = pos.MainY;
              hitdirn = Direction.Right;
            }
            else
            {
              squarex = pos.MainX - 1; squarey = pos.MainY;
              hitdirn = Direction.Left;
            }
          }
        }
      } while (!IsSquareSolid(squarex, squarey));

      hitpt = pos;
    }

    /// <summary>
    /// Inclusive tile range under the box; an edge lying exactly on a boundary excludes the tile
    /// past it. Example: pos.x = 2 &lt;&lt; 16 and size.x = 1 &lt;&lt; 16 give minx = maxx = 2.
    /// </summary>
    private void GetBoundTiles(Vector pos, Vector size, out int minx, out int maxx, out int miny, out int maxy)
    {
      Vector botright = pos + size;

      minx = pos.MainX;
      miny = pos.MainY;
      maxx = botright.MainX;
      maxy = botright.MainY;

      if ((botright.x & 0xffff) == 0) maxx--;
      if ((botright.y & 0xffff) == 0) maxy--;
    }

    private bool IsSquareType(int x, int y, TileType type)
    {
      if (x < 0 || x >= WIDTH) return false;
      if (y < 0 || y >= HEIGHT) return false;

      return map[x, y] == type;
    }

    /// <summary>
    /// Narrower than CollideSolid: only Solid and SolidNoGate count, which gate checks and the ray
    /// cast rely on.
    /// </summary>
    private bool IsSquareSolid(int x, int y)
    {
      if (x < 0 || x >= WIDTH) return false;
      if (y < 0 || y >= HEIGHT) return false;

      return map[x, y] == TileType.Solid ||
              map[x, y] == TileType.SolidNoGate;
    }

    /// <summary>
    /// Write-only; Right and Bottom are exclusive in WithinExclusion.
    /// </summary>
    public Rectangle? ExclusionArea { set { excludearea = value; } }

    private bool WithinExclusion(int x, int y)
    {
      if (excludearea == null) return false;
      return (x >= excludearea.Value.Left && x < excludearea.Value.Right &&
              y >= excludearea.Value.Top && y < excludearea.Value.Bottom);
    }

    // Test poster creation
    public void CreatePoster()
    {
      // At scale 16384 a tile's 32 pixels become 8, so a 32-tile area exactly fills 256 pixels.
      postertex = new RenderTarget2D(Global.graphics.GraphicsDevice, 256, 256);

      for (int y = 0; y < foreground.GetLength(1); y++)
      {
        for (int x = 0; x < foreground.GetLength(0); x++)
        {
          // ids number areas row by row and become the four-digit file suffix.
          CreatePoster(x, y, y * foreground.GetLength(0) + x);
        }
      }
    }

    /// <summary>
    /// Draws background, background objects, foreground and foreground objects in that order, so
    /// objects drawn by RenderMapStuff appear between the layers. The render target is returned to
    /// the back buffer before the PNG is written.
    /// </summary>
    private void CreatePoster(int x, int y, int id)
    {
      // Set to poster surface
      Global.graphics.GraphicsDevice.SetRenderTarget(postertex);
      Global.graphics.GraphicsDevice.Clear(Color.Black);

      // Disable depth test
      Global.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;
      Global.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;

      // Set new projection
      Matrix oldprojection = Global.projection;
      // The negative height makes y grow downward on screen, as it does in map coordinates.
      Global.projection = Matrix.CreateOrthographic(postertex.Width, -postertex.Height, -1, 1);

      // Load effects
      mapeffect = ContentStore.Effects.map;
      mapeffect.CurrentTechnique = mapeffect.Techniques["MapRender"];

      // Map
      Vector tl = new Vector(0, 0);
      // tl and br cover the whole map, so Render visits every area and the target clips what falls
      // outside.
      Vector br = new Vector(foreground.GetLength(0) * AREASIZE << 16, foreground.GetLength(1) * AREASIZE << 16);

      // Centres the view on the area's middle tile; a scale of 16384 is a quarter of Vector.MAIN_SCALE.
      Map.Mapping mapping = new Mapping(new Vector(x * AREASIZE + 16 << 16, y * AREASIZE + 16 << 16), 16384, 0);
      Global.centreScreen = new Vector2(postertex.Width / 2, postertex.Height / 2);

      // regular false selects the single mapmap texture rather than the animated frames.
      Render(mapping, tl, br, true, false);
      mapping.GetView();

      batch.Begin();
      Objects.RenderMapStuff(batch, mapping, Global.gametime);
      batch.End();

      Render(mapping, tl, br, false, false);
      batch.Begin();
      Objects.RenderForeMapStuff(batch, mapping, Global.gametime);
      batch.End();

      // Set to back buffer
      Global.graphics.GraphicsDevice.SetRenderTarget(null);
      FileStream fs = new FileStream("C:\\Projects\\poster\\poster" + id.ToString("0000") + ".png",
        FileMode.Create, FileAccess.Write, FileShare.Write);
      
      postertex.SaveAsPng(fs, postertex.Width, postertex.Height);
      fs.Close(); fs.Dispose();

      // Restore
      Global.projection = oldprojection;
    }

    /// <summary>
    /// Draws one layer, bg choosing background or foreground, for every area overlapping tl..br.
    /// The loops run from the bottom-right area index down to the top-left and skip indices outside
    /// the grid.
    /// </summary>
    public void Render(Mapping mapping, Vector tl, Vector br, bool bg, bool regular)
    {
      mapeffect.Parameters["View"].SetValue(mapping.GetView());
      mapeffect.Parameters["Projection"].SetValue(Global.projection);

      if (regular)
      {
        // Cycles through six textures, each held for six ticks: ticker 13 gives (13 / 6) % 6 = 2.
        mapeffect.Parameters["Texture"].SetValue(ContentStore.Map.map[(Global.ticker / 6) % 6]);
      }
      else
      {
        mapeffect.Parameters["Texture"].SetValue(ContentStore.Map.mapmap);
      }
      Global.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;

      // Widens the visible rectangle by 40960 units on each side before converting to area
      // indices.
      tl.x -= 40960;
      tl.y -= 40960;
      br.x += 40960;
      br.y += 40960;

      for (int y = br.MainY / AREASIZE; y >= tl.MainY / AREASIZE; y--)
      {
        for (int x = br.MainX / AREASIZE; x >= tl.MainX / AREASIZE; x--)
        {
          if (x >= 0 && x < foreground.GetLength(0) && y >= 0 && y < foreground.GetLength(1))
          {
            // Areas sit at multiples of AREASIZE*TILE_SIZE = 1024 pixels; area (2, 1) is
            // translated to (2048, 1024).
            mapeffect.Parameters["World"].SetValue(Matrix.CreateTranslation(x * AREASIZE * TILE_SIZE, y * AREASIZE * TILE_SIZE, 0));
            mapeffect.CurrentTechnique.Passes[0].Apply();

            if (bg)
            {
              background[x, y].Render();
            }
            else
            {
              foreground[x, y].Render();
            }
          }
        }
      }
    }

    /// <summary>
    /// Camera with centre in position units, scale where Vector.MAIN_SCALE is 1x, and angle in
    /// radians. The setters cache flt_scale, cos and sin, which MapToScreen reads, so scale and
    /// angle must change through the properties.
    /// </summary>
    public class Mapping
    {
      public Vector centre;
      private int scale;
      private float angle;

      private float flt_scale;
      private float cos, sin;

      public Mapping() { }
      public Mapping(Vector centre, int scale, float angle)
      {
        this.centre = centre;

        Scale = scale;
        Angle = angle;
      }

      public int Scale
      {
        get
        {
          return scale;
        }
        set
        {
          scale = value;
          flt_scale = scale / (float)Vector.MAIN_SCALE;
        }
      }

      public float Angle
      {
        get
        {
          return angle;
        }
        set
        {
          angle = value;
          cos = (float)Math.Cos(angle);
          sin = (float)Math.Sin(angle);
        }
      }

      /// <summary>
      /// change is compared with Vector.MAIN_SCALE, the value for a ratio of 1. Within 100 of it
      /// the scale snaps to the target; otherwise its offset from MAIN_SCALE goes through
      /// LongMultiply with 8192 before being applied to scale.
      /// </summary>
      public void TendScaleTowards(int targetscale)
      {
        int change = Global.LongDivide(targetscale, scale);

        if (Math.Abs(change - Vector.MAIN_SCALE) < 100)
        {
          Scale = targetscale;
          return;
        }

        change = Vector.MAIN_SCALE + Global.LongMultiply(change - Vector.MAIN_SCALE, 8192);
        Scale = Global.LongMultiply(scale, change);
      }

      /// <summary>
      /// Each call moves centre by LongMultiply of the remaining distance with speed.
      /// </summary>
      public void TendCentreTowards(Vector target, int speed)
      {
        Vector dist = target - centre;
        centre += dist.LongMultiply(speed);
      }

      /// <summary>
      /// Converts the centre offset to pixels, scales and rotates; unlike MapToScreen it omits
      /// centreScreen, which the projection must supply. A centre of 65536 translates by -32
      /// pixels.
      /// </summary>
      public Matrix GetView()
      {
        return Matrix.CreateTranslation(-centre.x / (float)PIXELSIZE, -centre.y / (float)PIXELSIZE, 0) *
                Matrix.CreateScale(flt_scale) *
                Matrix.CreateRotationZ(angle);
      }

      static Vector2 halfpix = new Vector2(0.5f);
      /// <summary>
      /// The halfpix parameter hides the static field, hence Mapping.halfpix below. Example: a
      /// point one tile right of centre at scale MAIN_SCALE and angle 0 gives xdist 65536 / 2048 =
      /// 32, so it lands 32 pixels right of centreScreen.
      /// </summary>
      public Vector2 MapToScreen(Vector pos, bool halfpix = false)
      {
        Vector2 screen = Global.centreScreen;
        Vector dist = pos - centre;

        float xdist = dist.x * flt_scale / PIXELSIZE;
        float ydist = dist.y * flt_scale / PIXELSIZE;

        screen.X += cos * xdist - sin * ydist;
        screen.Y += sin * xdist + cos * ydist;

        if (halfpix)
        {
          screen += Mapping.halfpix;
        }

        return screen;
      }

      /// <summary>
      /// Reverses MapToScreen by subtracting centreScreen, dividing by the scale and rotating by
      /// -angle; the int casts truncate, so a round trip can differ by up to one unit.
      /// </summary>
      public Vector ScreenToMap(Vector2 scrpos)
      {
        float invcos = (float)Math.Cos(-angle);
        float invsin = (float)Math.Sin(-angle);

        scrpos -= Global.centreScreen;
        scrpos /= flt_scale;

        float xdist = invcos * scrpos.X - invsin * scrpos.Y;
        float ydist = invsin * scrpos.X + invcos * scrpos.Y;

        return new Vector(centre.x + (int)(xdist * PIXELSIZE), centre.y + (int)(ydist * PIXELSIZE));
      }

      /// <summary>
      /// Text turns with the camera angle and grows with its zoom.
      /// </summary>
      public void DrawText(
          Microsoft.Xna.Framework.Graphics.SpriteFont font, Microsoft.Xna.Framework.Graphics.SpriteBatch batch,
          string text, Vector worldpos, Color color, float scale)
      {
        Vector2 screenpos = MapToScreen(worldpos, false);
        TextMan.DrawText(font, batch, text, screenpos, color, angle, scale * flt_scale, TextMan.DrawFlags.None);
      }
    }
  }
}

/*
 * Shared static game state plus math helpers. The state covers graphics objects, fonts, random
 * numbers, sound, the two maps chosen by save-game difficulty, timers, storage and screen size,
 * which the screen helpers read. The math comes in float Vector2 and 16.16 fixed-point Vector
 * forms, where 65536 is one unit, plus Direction conversions, line intersection and polygon
 * clipping.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Gateways
{
    static class Global
    {
        //Map units in one grid block (32 pixels of 2048)
        public const int GRIDSIZE = 65536;

        //Fundamental objects
        public static GraphicsDeviceManager graphics;
        public static DepthStencilState stencilstate;
        public static SpriteFont gamefont;
        public static SpriteFont chalkfont;

        public static Random rnd = new Random();
        //Fixed sequence of random numbers, filled once at startup
        public static int[] rndseq = new int[1024];

        //Global resources
        public static SoundMan soundman = new SoundMan();
        public static Map map_normal;
        public static Map map_hard;
        /// <summary>
        /// Difficulty 0 selects map_normal; any other value, not just 1, selects map_hard.
        /// </summary>
        public static Map Map 
        {
            get
            {
                if (GameProgress.SaveGame.difficulty == 0)
                    return map_normal;
                else
                    return map_hard;
            }
        }

        //Ticker monitors speed of the game
        public static int ticker = 0;


        //Time monitors the game world
        public static int gametime = 0;

        //Time travel variables
        public static bool timetravel = false;

        //Storage device
        public static StorageDevice device;
        public static bool usedevice = false;

        /// <summary>
        /// Field initializers run first, so rnd and rndseq exist here; the unseeded Random makes
        /// the table differ between runs.
        /// </summary>
        static Global()
        {
            for (int i = 0; i < rndseq.Length; i++)
            {
                rndseq[i] = rnd.Next();
            }
        }

        //Trial mode
        public static bool IsTrialMode
        {
            get
            {
                return Guide.IsTrialMode;
            }
        }

        //Guide open
        static bool guideopen = false;

        //Screen size
        public static int screenWidth;
        public static int screenHeight;

        //Center of screen
        public static Vector2 centreScreen;


        //Projection matrix
        public static Matrix projection;

        public static Vector2 ScreenSize()
        {
            return new Vector2(screenWidth, screenHeight);
        }

        //Screen scale
        public static int ScreenScale
        {
            get
            {
                // Average of width and height over 1000 in 16.16 fixed point: 1280x720 gives (2000
                // << 16) / 2000 = 65536, or 1.0. Width plus height must stay under 32768 so the
                // shift fits in an int.
                return ((screenWidth + screenHeight) << 16) / 2000;
            }
        }

        //Screen scale float
        public static float ScreenScaleF
        {
            get
            {
                return (screenWidth + screenHeight) / 2000.0f;
            }
        }

        //Screen rectangle
        public static Rectangle ScreenRect
        {
            get
            {
                return new Rectangle(0, 0, screenWidth, screenHeight);
            }
        }

        /// <summary>
        /// Maps pixels to -1..1 with Y flipped: at 1280x720, (0,0) becomes (-1,1) and (640,360)
        /// becomes (0,0). It needs a nonzero screen size.
        /// </summary>
        public static void ScreenToBasic(ref Vector2 pt)
        {
            //Convert screen coordinates to basic graphics coords
            pt.X = 2.0f * ((pt.X / screenWidth) - 0.5f);
            pt.Y = -2.0f * ((pt.Y / screenHeight) - 0.5f);
        }

        public static float RndFloat()
        {
            return (float)rnd.NextDouble();
        }

        /// <summary>
        /// Seeds wrap every 1024, so 5 and 1029 match; a negative seed throws, since C# % keeps the
        /// dividend's sign.
        /// </summary>
        public static int RndSeq(int seed)
        {
            return Global.rndseq[seed % Global.rndseq.Length];
        }


        public static bool Trial
        {
            get
            {
                return Guide.IsTrialMode;
            }
        }

        public static bool GuideVisible
        {
            get
            {
                return Guide.IsVisible;
            }
        }

        /// <summary>
        /// Succeeds only when the guide is neither visible nor already claimed; the claim blocks
        /// later calls until CloseGuide clears it.
        /// </summary>
        public static bool OpenGuide()
        {
            bool r = !GuideVisible && !guideopen;
            if (r)
            {
                guideopen = true;
            }
            return r;
        }

        public static void CloseGuide()
        {
            guideopen = false;
        }

        public static void LaunchBrowser()
        {
        }




        /// <summary>
        /// Multiplies 16.16 values through a 64-bit product, then drops 16 fraction bits: 1.5
        /// (98304) times 2.0 (131072) gives 196608, or 3.0.
        /// </summary>
        public static int LongMultiply(int x, int y)
        {
            return (int)((long)x * (long)y >> 16);
        }


        /// <summary>
        /// Shifting x first keeps the quotient at 16.16: (196608 &lt;&lt; 16) / 131072 = 98304, so
        /// 3.0 / 2.0 = 1.5. A zero y throws.
        /// </summary>
        public static int LongDivide(int x, int y)
        {
            return (int)(((long)x << 16) / (long)y);
        }

        /// <summary>
        /// Angle 0 points along +Y and positive angles turn toward +X; AngleDistToVector2 negates Y
        /// so 0 points to -Y. VectorToAngle and VectorToAngle2 invert them.
        /// </summary>
        public static Vector2 AngleDistToVector(float angle, float distance)
        {
            Vector2 vector = Vector2.Zero;
            vector.X = (float)(distance * Math.Sin(angle));
            vector.Y = (float)(distance * Math.Cos(angle));
            return vector;
        }

        public static Vector2 AngleDistToVector2(float angle, float distance)
        {
            Vector2 vector = Vector2.Zero;
            vector.X = (float)(distance * Math.Sin(angle));
            vector.Y = (float)(-distance * Math.Cos(angle));
            return vector;
        }

        public static float VectorToAngle(Vector2 vector)
        {
            return (float)Math.Atan2(vector.X, vector.Y);
        }

        public static float VectorToAngle2(Vector2 vector)
        {
            return (float)Math.Atan2(vector.X, -vector.Y);
        }

        public static float VectorToDist(Vector2 vector)
        {
            return (float)Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }

        /// <summary>
        /// Squares in long so fixed-point components don't overflow; the result is a raw length.
        /// </summary>
        public static int VectorToDist(Vector vector)
        {
            return (int)Math.Sqrt((long)vector.x * vector.x + (long)vector.y * vector.y);
        }


        /// <summary>
        /// Angle 0 gives (0, -distance) and PI/2 gives (distance, 0), truncated toward zero;
        /// VectorToAngle(Vector) and Vector.Angle invert it.
        /// </summary>
        public static Vector AngleDistToVector(float angle, int distance)
        {
            int x = (int)(distance * Math.Sin(angle));
            int y = (int)(distance * Math.Cos(angle));
            return new Vector(x, -y);
        }

        public static float VectorToAngle(Vector vector)
        {
            return (float)Math.Atan2(vector.x, -vector.y);
        }

        /// <summary>
        /// From v^2 = u^2 + 2as: going from 0 to 10 over 25 gives 100 / 50 = 2.
        /// </summary>
        public static float CalcAccel(float startspeed, float endspeed, float distance)
        {
            return (endspeed * endspeed - startspeed * startspeed) / (2 * distance);
        }

        public static float CalcTime(float startspeed, float endspeed, float accel)
        {
            return (endspeed - startspeed) / accel;
        }

        /// <summary>
        /// Uses ==, so None or combined flags leave x and y unchanged; Up decreases y.
        /// </summary>
        public static void MoveInDirn(Direction dirn, ref int x, ref int y, int amount)
        {
            if (dirn == Direction.Up) y -= amount;
            if (dirn == Direction.Down) y += amount;
            if (dirn == Direction.Left) x -= amount;
            if (dirn == Direction.Right) x += amount;
        }


        public static int DirnAsValue(Direction d)
        {
            switch (d)
            {
                case Direction.Up: return 0;
                case Direction.Right: return 1;
                case Direction.Down: return 2;
                case Direction.Left: return 3;
            }
            throw new Exception("Unknown direction");
        }


        public static Direction ValueAsDirn(int val)
        {
            switch (val)
            {
                case 0: return Direction.Up;
                case 1: return Direction.Right;
                case 2: return Direction.Down;
                case 3: return Direction.Left;
                default: throw new Exception("Unknown direction");
            }
        }


        public static float AngleFromDirn(Direction dirn)
        {
            switch (dirn)
            {
                case Direction.Right: return (float)(Math.PI / 2.0);
                case Direction.Down: return (float)(Math.PI);
                case Direction.Left: return (float)(-Math.PI / 2.0);
                default: return 0.0f;
            }
        }

        /// <summary>
        /// Turns each set bit clockwise separately, so combined flags rotate as a set: Up|Right
        /// becomes Right|Down.
        /// </summary>
        public static Direction RotateRight(Direction dirn)
        {
            Direction newdirn = Direction.None;
            if ((dirn & Direction.Up) != 0)
                newdirn |= Direction.Right;
            if ((dirn & Direction.Right) != 0)
                newdirn |= Direction.Down;
            if ((dirn & Direction.Down) != 0)
                newdirn |= Direction.Left;
            if ((dirn & Direction.Left) != 0)
                newdirn |= Direction.Up;
            return newdirn;
        }

        public static Direction RotateLeft(Direction dirn)
        {
            Direction newdirn = Direction.None;
            if ((dirn & Direction.Up) != 0)
                newdirn |= Direction.Left;
            if ((dirn & Direction.Left) != 0)
                newdirn |= Direction.Down;
            if ((dirn & Direction.Down) != 0)
                newdirn |= Direction.Right;
            if ((dirn & Direction.Right) != 0)
                newdirn |= Direction.Up;
            return newdirn;
        }

        /// <summary>
        /// Only the first set bit in the order Up, Down, Left, Right counts, so Up|Left gives Down.
        /// </summary>
        public static Direction Opposite(Direction dirn)
        {
            if ((dirn & Direction.Up) != 0)
                return Direction.Down;
            if ((dirn & Direction.Down) != 0)
                return Direction.Up;
            if ((dirn & Direction.Left) != 0)
                return Direction.Right;
            if ((dirn & Direction.Right) != 0)
                return Direction.Left;
            return Direction.None;
        }

        /// <summary>
        /// Counter-clockwise when Y points up and clockwise on a Y-down screen: (1,0) turned by
        /// PI/2 gives about (0,1).
        /// </summary>
        public static Vector2 RotateVector(Vector2 vector, float angle)
        {
            Vector2 newvec = Vector2.Zero;
            float cosa = (float)Math.Cos(angle);
            float sina = (float)Math.Sin(angle);
            newvec.X = cosa * vector.X - sina * vector.Y;
            newvec.Y = sina * vector.X + cosa * vector.Y;
            return newvec;
        }

        /// <summary>
        /// Solves adx*X + ady*Y + ac = 0 for both infinite lines by Cramer's rule, with ac and det
        /// shifted right 16 to keep 16.16 scale. Null means the shifted determinant is zero:
        /// parallel lines, or nearly parallel ones whose unshifted determinant lies between 1 and
        /// 65535.
        /// </summary>
        public static Vector? LineIntersect(Vector pa0, Vector pa1, Vector pb0, Vector pb1)
        {
            long adx = pa1.y - pa0.y;
            long ady = pa0.x - pa1.x;
            long ac = ((long)pa1.x * (long)pa0.y - (long)pa0.x * (long)pa1.y) >> 16;
            long bdx = pb1.y - pb0.y;
            long bdy = pb0.x - pb1.x;
            long bc = ((long)pb1.x * (long)pb0.y - (long)pb0.x * (long)pb1.y) >> 16;

            long det = (adx * bdy - bdx * ady) >> 16;
            if (det == 0)
                return null;
            Vector newpt = new Vector((int)((ady * bc - bdy * ac) / det),
                                      (int)((bdx * ac - adx * bc) / det));
            return newpt;
        }

        /// <summary>
        /// p lies between two endpoints on an axis when (p - e0) * (p - e1) is not positive; the
        /// &gt;&gt; 16 still passes products under 65536 from rounding.
        /// </summary>
        public static Vector? LineSegIntersect(Vector pa0, Vector pa1, Vector pb0, Vector pb1)
        {
            Vector? pt = LineIntersect(pa0, pa1, pb0, pb1);
            if (pt == null)
                return null;
            //Check within bounds of first line
            long s0 = (long)(pt.Value.x - pa0.x) * (long)(pt.Value.x - pa1.x);
            long t0 = (long)(pt.Value.y - pa0.y) * (long)(pt.Value.y - pa1.y);
            if ((s0 >> 16) > 0 ||
                (t0 >> 16) > 0)
                return null;
            //Check within bounds of second line
            long s1 = (long)(pt.Value.x - pb0.x) * (long)(pt.Value.x - pb1.x);
            long t1 = (long)(pt.Value.y - pb0.y) * (long)(pt.Value.y - pb1.y);
            if ((s1 >> 16) > 0 ||
                (t1 >> 16) > 0)
                return null;
            return pt;
        }

        /// <summary>
        /// Float form without the shifts; a determinant of magnitude at most 0.1 counts as
        /// parallel, whatever the coordinate scale.
        /// </summary>
        public static Vector2? LineIntersect(Vector2 pa0, Vector2 pa1, Vector2 pb0, Vector2 pb1)
        {
            float adx = pa1.Y - pa0.Y;
            float ady = pa0.X - pa1.X;
            float ac = pa1.X * pa0.Y - pa0.X * pa1.Y;
            float bdx = pb1.Y - pb0.Y;
            float bdy = pb0.X - pb1.X;
            float bc = pb1.X * pb0.Y - pb0.X * pb1.Y;

            float det = adx * bdy - bdx * ady;
            if (Math.Abs(det) <= 0.1f)
                return null;
            Vector2 newpt = Vector2.Zero;
            newpt.X = (ady * bc - bdy * ac) / det;
            newpt.Y = (bdx * ac - adx * bc) / det;
            return newpt;
        }

        /// <summary>
        /// Clips p0 in place against each edge of p1, keeping the part to the right of each edge as
        /// LeftOfLine defines it; an empty p0 means no overlap. p0 must start non-empty.
        /// </summary>
        public static void PolyIntersection(List<Vector2> p0, List<Vector2> p1)
        {
            //Clip p0 to p1
            for (int i = 0; i < p1.Count; i++)
            {
                Vector2 pc0 = p1[i];
                Vector2 pc1 = p1[(i + 1) % p1.Count];

                //Find intersections
                int idx0 = -1;
                int idx1 = -1;

                bool ptleft;
                int onleftCount = 0;
                int offrightCount = 0;

                ptleft = LeftOfLine(pc0, pc1, p0[0]);
                for (int j = 0; j < p0.Count; j++)
                {
                    if (ptleft)
                        onleftCount++;
                    else
                        offrightCount++;
                    bool nextptleft = LeftOfLine(pc0, pc1, p0[(j + 1) % p0.Count]);
                    // idx0 marks an edge of p0 going from right to left, and idx1 one going from
                    // left to right.
                    if (!ptleft)
                        if (nextptleft)
                            idx0 = j;
                    if (ptleft && !nextptleft)
                        idx1 = j;
                    ptleft = nextptleft;
                }
                // Rebuilds p0 as the entry point, the exit point, then the right-side vertices
                // from idx1 + 1 round to idx0. Example: a square with vertices 0 and 1 on the left
                // gives idx0 = 3, idx1 = 1 and pt0, pt1, p0[2], p0[3].
                if ((idx0 != -1) && (idx1 != -1))
                {
                    templist.Clear();
                    Vector2? nullablept0 = LineIntersect(pc0, pc1, p0[idx0], p0[(idx0 + 1) % p0.Count]);
                    Vector2? nullablept1 = LineIntersect(pc0, pc1, p0[idx1], p0[(idx1 + 1) % p0.Count]);
                    if ((nullablept0.HasValue) &&
                        (nullablept1.HasValue))
                    {
                        templist.Add(nullablept0.Value);
                        templist.Add(nullablept1.Value);
                        int j = (idx1 + 1) % p0.Count;
                        while (j != idx0)
                        {
                            templist.Add(p0[j]);
                            j = (j + 1) % p0.Count;
                        }
                        templist.Add(p0[j]);
                        p0.Clear();
                        p0.AddRange(templist);
                        continue;
                    }
                }
                // With no usable crossing, a p0 lying mostly left is outside and is emptied;
                // mostly right or tied, it stays for the next edge.
                if (onleftCount > offrightCount)
                {
                    //Most of poly on left, no intersection
                    p0.Clear();
                    return;
                }
            }
        }


        /// <summary>
        /// Scratch list reused by every PolyIntersection call, so calls must not run concurrently.
        /// </summary>
        private static List<Vector2> templist = new List<Vector2>(64);

        /// <summary>
        /// Cross-product sign of (pt - line0) against (line1 - line0): line (0,0)-(0,1) with pt
        /// (1,0) gives 1 &gt;= 0, so true. Points within FltCmp tolerance of the line count as
        /// left.
        /// </summary>
        public static bool LeftOfLine(Vector2 line0, Vector2 line1, Vector2 pt)
        {
            float calc0 = (pt.X - line0.X) * (line1.Y - line0.Y);
            float calc1 = (line1.X - line0.X) * (pt.Y - line0.Y);
            return FltCmp.GE(calc0, calc1);
        }

        /// <summary>
        /// Fixed-point form: LongMultiply keeps each product at 16.16 scale, and exact ties count
        /// as left.
        /// </summary>
        public static bool LeftOfLine(Vector line0, Vector line1, Vector pt)
        {
            int calc0 = LongMultiply((pt.x - line0.x), (line1.y - line0.y));
            int calc1 = LongMultiply((line1.x - line0.x), (pt.y - line0.y));

            return calc0 >= calc1;
        }
    }
}

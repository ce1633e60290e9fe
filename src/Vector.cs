/*
 * A 2D integer vector in 16.16 fixed point, where One (65536) is one unit, and MainX and FractionX
 * split each component into whole and fractional parts. Operators work on raw values, while
 * LongMultiply and LongDivide scale by fixed-point factors through Global. Angles use the
 * convention where 0 points to -y, and Convert scales down by 2048.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Gateways
{
    public struct Vector
    {
        public static Vector Zero = new Vector();
        public const int MAIN_SCALE = 65536;
        public const int One = MAIN_SCALE;
        public int x, y;

        public Vector(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector(float x, float y) : this((int)x, (int)y) { }

        /// <summary>
        /// Truncates without scaling by One, so Vector2 (1.5, 2) becomes raw (1, 2), a tiny
        /// fraction of a unit.
        /// </summary>
        public static implicit operator Vector(Vector2 value)
        {
            return new Vector((int)value.X, (int)value.Y);
        }

        public static bool operator ==(Vector pos0, Vector pos1)
        {
            return pos0.x == pos1.x && pos0.y == pos1.y;
        }

        public static bool operator !=(Vector pos0, Vector pos1)
        {
            return !(pos0 == pos1);
        }

        public static Vector operator +(Vector p1, Vector p2)
        {
            return new Vector(p1.x + p2.x, p1.y + p2.y);
        }

        public static Vector operator -(Vector p1, Vector p2)
        {
            return new Vector(p1.x - p2.x, p1.y - p2.y);
        }

        /// <summary>
        /// Scales raw components; multiplying two fixed-point values needs LongMultiply instead.
        /// </summary>
        public static Vector operator *(Vector pos, int multiple)
        {
            return new Vector(pos.x * multiple, pos.y * multiple);
        }
        public static Vector operator *(Vector pos, float multiple)
        {
            return new Vector((int)(pos.x * multiple), (int)(pos.y * multiple));
        }

        public static Vector operator /(Vector pos, int divide)
        {
            return new Vector(pos.x / divide, pos.y / divide);
        }

        public float Angle()
        {
            return (float)Math.Atan2(x, -y);
        }

        /// <summary>
        /// Drops fractions before squaring, in int: (1.5, 0) gives MainX 1 and a distance of 1.
        /// </summary>
        public int MainDist()
        {
            return (int)Math.Sqrt((MainX * MainX + MainY * MainY));
        }

        public int Dist()
        {
            return (int)Math.Sqrt((long)x * (long)x + (long)y * (long)y);
        }

        public long DistSquared()
        {
            // Shifts the squared length back to 16.16: (2.0, 0) gives 131072^2 >> 16 = 262144, or
            // 4.0.
            return ((long)x * (long)x + (long)y * (long)y) >> 16;
        }

        public Vector Rotate(float angle)
        {
            Vector newvec = new Vector();
            float cosa = (float)Math.Cos(angle);
            float sina = (float)Math.Sin(angle);
            newvec.x = (int)(cosa * x - sina * y);
            newvec.y = (int)(sina * x + cosa * y);
            return newvec;
        }

        /// <summary>
        /// Mutates in place; each quarter turn maps (x, y) to (-y, x), and turns wraps to 0..3 so
        /// -1 acts as 3. Calling it on a copy changes only the copy.
        /// </summary>
        public void Rotate(int turns)
        {
            while (turns < 0) turns += 4;
            while (turns > 3) turns -= 4;
            while (turns > 0)
            {
                int tmp = x;
                x = -y;
                y = tmp;
                turns--;
            }
        }

        //Accessors
        public int MainX
        {
            // The arithmetic shift floors, so x = -32768 (-0.5) gives MainX -1 and FractionX
            // 32768: -1 + 0.5.
            get { return x >> 16; }
        }

        public int MainY
        {
            get { return y >> 16; }
        }

        public int FractionX
        {
            get { return x & 0xFFFF; }
        }

        public int FractionY
        {
            get { return y & 0xFFFF; }
        }

        public Vector LongMultiply(int value)
        {
            return new Vector()
            {
                x = Global.LongMultiply(x, value),
                y = Global.LongMultiply(y, value)
            };
        }

        public Vector LongDivide(int value)
        {
            return new Vector()
            {
                x = Global.LongDivide(x, value),
                y = Global.LongDivide(y, value)
            };
        }


        public Vector MoveInDirection(Direction dirn, int dist)
        {
            if (dirn == Direction.Up)
                return this + new Vector(0, -dist);
            if (dirn == Direction.Down)
                return this + new Vector(0, dist);
            if (dirn == Direction.Left)
                return this + new Vector(-dist, 0);
            if (dirn == Direction.Right)
                return this + new Vector(dist, 0);
            return this;
        }

        public Vector3 Convert
        {
            get
            {
                // Divides by 2048, so one grid block of 65536 becomes 32.0.
                return new Vector3(x / (float)(1 << 11), y / (float)(1 << 11), 0.0f);
            }
        }

        /// <summary>
        /// Reads x then y as little-endian Int32, overwriting this vector.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            x = reader.ReadInt32();
            y = reader.ReadInt32();
        }
    }
}

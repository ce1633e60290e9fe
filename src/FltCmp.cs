/*
 * Compares floats with an absolute tolerance of 0.0001: values that close count as equal, and GT
 * and LT never hold for them.
 */
using System;

namespace Gateways
{
    static class FltCmp
    {
        public static bool EQ(float a, float b)
        {
            // The tolerance does not scale with magnitude, so it is the same at 0.001 as at 10000.
            return Math.Abs(a - b) <= 0.0001f;
        }

        public static bool NE(float a, float b)
        {
            return !EQ(a, b);
        }

        public static bool GE(float a, float b)
        {
            return (a > b || EQ(a, b));
        }

        public static bool LE(float a, float b)
        {
            return (a < b || EQ(a, b));
        }

        public static bool GT(float a, float b)
        {
            return (a > b && !EQ(a, b));
        }

        public static bool LT(float a, float b)
        {
            return (a < b && !EQ(a, b));
        }
    }
}

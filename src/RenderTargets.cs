/*
 * Holds two screen-sized render targets and hands them out alternately, so a pass can read the
 * last target while drawing into the other. Init must run before either property is used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Gateways
{
    static class RenderTargets
    {
        static RenderTarget2D[] targets;
        public static void Init()
        {
            targets = new RenderTarget2D[2];
            for (int i = 0; i < targets.Length; i++)
            {
                targets[i] = new RenderTarget2D(Global.graphics.GraphicsDevice, Global.screenWidth, Global.screenHeight, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.DiscardContents);
            }
        }

        public static RenderTarget2D GetCurrent { get { return targets[currenttarg]; } }
        public static RenderTarget2D GetNext
        {
            get
            {
                // Flips between 0 and 1 on every read; GetCurrent returns the last target handed
                // out without flipping.
                currenttarg = 1 - currenttarg;
                return targets[currenttarg];
            }
        }

        static int currenttarg = 0;
    }
}

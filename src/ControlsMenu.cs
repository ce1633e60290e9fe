/*
 * Shows the controls screen as a picture of a gamepad or keyboard with translated labels around
 * it, revealing more labels as the save game collects more major items. Frame turns progress into
 * a number from 0 to 4 that both picks the picture and gates the labels, each threshold adding to
 * those below it. Update leaves the menu by returning the action handed to the constructor when
 * the back button is hit, and otherwise defers to MenuBase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
    class ControlsMenu : MenuBase
    {
        /// <summary>
        /// Handed back from Update when the player backs out; whoever receives it decides what
        /// happens next.
        /// </summary>
        Action back;

        public ControlsMenu(Action back)
        {
            Init(new Vector2(896, 576));
            this.back = back;
        }

        public override Action Update()
        {
            if (Input.ButtonHit(Input.Button.MenuBack))
            {
                Global.soundman.PlaySound("Menu_Back");
                return back;
            }
            else
                return base.Update();
        }

        public override void Draw()
        {
            // Common anchor for the picture and every label; each label offset is added to it.
            Vector2 pos = new Vector2(0, 20);
            // The base drawing runs before this method's batch begins, so the picture and labels
            // come after it.
            base.Draw();
            batch.Begin();

            // Input.keysused picks the keyboard layout; otherwise the controller picture and its
            // label positions are used.
            if (!Input.keysused) //Controller
            {
                // Both picture arrays are indexed by Frame, so each needs at least five entries,
                // for frames 0 to 4.
                GameTex controltex = ContentStore.Title.controllers[Frame];
                DrawTex(controltex, pos, Color.White, controltex.Centre);
                DrawText(TextMan.GetText("CONTROLS_MAP"),               pos + new Vector2(-60, -100));
                DrawText(TextMan.GetText("CONTROLS_PAUSE"),             pos + new Vector2(50, -100));
                DrawText(TextMan.GetText("CONTROLS_INTERACT"),          pos + new Vector2(240, -40),    TextMan.DrawFlags.VerCentre);
                DrawText(TextMan.GetText("CONTROLS_JUMP"),              pos + new Vector2(240, 140),    TextMan.DrawFlags.VerCentre);
                DrawText(TextMan.GetText("CONTROLS_MOVE"),              pos + new Vector2(-240, 10),    TextMan.DrawFlags.Right);
                // Frame 1 or more means the gateway is collected, adding the gateway, aim and
                // cancel labels.
                if (Frame > 0)
                {
                    DrawText(TextMan.GetText("CONTROLS_PRIMARY_GATEWAY"),   pos + new Vector2(-160, -160));
                    DrawText(TextMan.GetText("CONTROLS_SECONDARY_GATEWAY"), pos + new Vector2( 160, -160));
                    DrawText(TextMan.GetText("CONTROLS_AIM"),               pos + new Vector2(20, 180),     TextMan.DrawFlags.HorCentre);
                    DrawText(TextMan.GetText("CONTROLS_CANCEL_GATEWAYS"),   pos + new Vector2(240, 40),     TextMan.DrawFlags.VerCentre);
                    DrawText(TextMan.GetText("CONTROLS_CHECK_AIM"),         pos + new Vector2(-240, 35),    TextMan.DrawFlags.Right, 0.3f);
                }
                // Later thresholds follow the item order in Frame: torch at 2, gateway selection
                // at 3, mirror at 4.
                if (Frame > 1)
                {
                    DrawText(TextMan.GetText("CONTROLS_TORCH"),             pos + new Vector2(240, -120),   TextMan.DrawFlags.VerCentre);
                }
                if (Frame > 2)
                {
                    DrawText(TextMan.GetText("CONTROLS_SELECT_GATEWAY"),    pos + new Vector2(-240, 180),   TextMan.DrawFlags.Right);
                }
                if (Frame > 3)
                {
                    DrawText(TextMan.GetText("CONTROLS_MIRROR"),            pos + new Vector2(-230, -110),  TextMan.DrawFlags.Right);
                }
            }
            else //Keyboard
            {
                GameTex controltex = ContentStore.Title.keys[Frame];
                DrawTex(controltex, pos, Color.White, controltex.Centre);
                // The keyboard layout has no pause label and places every shared label differently
                // from the controller one.
                DrawText(TextMan.GetText("CONTROLS_MAP"),               pos + new Vector2(240, 140),    TextMan.DrawFlags.VerCentre);
                DrawText(TextMan.GetText("CONTROLS_INTERACT"),          pos + new Vector2(-260, 160),   TextMan.DrawFlags.Right);
                DrawText(TextMan.GetText("CONTROLS_JUMP"),              pos + new Vector2(-120, 200),   TextMan.DrawFlags.HorCentre);
                DrawText(TextMan.GetText("CONTROLS_MOVE"),              pos + new Vector2(-260, 80),    TextMan.DrawFlags.Right);
                if (Frame > 0)
                {
                    DrawText(TextMan.GetText("CONTROLS_AIM_VIEW"),          pos + new Vector2(-50, -180));
                    DrawText(TextMan.GetText("CONTROLS_PRIMARY_GATEWAY"),   pos + new Vector2(90,  -180));
                    DrawText(TextMan.GetText("CONTROLS_SECONDARY_GATEWAY"), pos + new Vector2(270, -180));
                    DrawText(TextMan.GetText("CONTROLS_AIM"),               pos + new Vector2(240, -60),    TextMan.DrawFlags.VerCentre);
                    DrawText(TextMan.GetText("CONTROLS_CANCEL_GATEWAYS"),   pos + new Vector2(240, 50),     TextMan.DrawFlags.VerCentre);
                }
                if (Frame > 1)
                {
                    DrawText(TextMan.GetText("CONTROLS_TORCH"),             pos + new Vector2(-260, -80),   TextMan.DrawFlags.Right);
                }
                if (Frame > 2)
                {
                    DrawText(TextMan.GetText("CONTROLS_SELECT_GATEWAY"),    pos + new Vector2(-220, -180));
                }
                if (Frame > 3)
                {
                    DrawText(TextMan.GetText("CONTROLS_MIRROR"),            pos + new Vector2(-260,-40),    TextMan.DrawFlags.Right);
                }
            }

            batch.End();
        }

        /// <summary>
        /// Checks items in a fixed order and stops at the first one missing: with the gateway and
        /// torch collected but not scaling, it returns 2 even if the mirror is also held.
        /// </summary>
        int Frame
        {
            get
            {
                if (!GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
                    return 0;
                if (!GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Torch))
                    return 1;
                if (!GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Scaling))
                    return 2;
                if (!GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Mirror))
                    return 3;

                return 4;
            }
        }
    }
}

/*
 * Builds and draws a tutorial info box for one GameProgress.Tutorial value. The constructor
 * fetches heading and body text by the tutorial's number, then a per-tutorial switch sets the
 * anchor position, a starting size, the Direction the box extends in, and optional pointer
 * endpoints with a target. A layout pass wraps the text and sizes the box: Up/Down boxes keep
 * their width and grow in height, Left/Right boxes keep their height and grow in width, and other
 * boxes keep both. Update fades the box once its goal is met, and Render draws the text with
 * offsets matching the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class TutorialBox : InfoBox
	{
        private const float TEXT_HEADING_SIZE = 0.5f; 
        private const float TEXT_BODY_SIZE = 0.30f;

        /// <summary>
        /// Selects the layout in the constructor, the fade condition in Update and the text keys in
        /// GetString.
        /// </summary>
        GameProgress.Tutorial tutorial;
        /// <summary>
        /// Wrapped heading lines, or null when there is no heading text; after construction, body
        /// holds the wrapped body joined with newlines.
        /// </summary>
        List<string> heading;
        string body;

		public TutorialBox(GameProgress.Tutorial tutorial)
		{
            // Direction.None has no bits set and so leads to the fixed-size layout branch; the
            // pointer endpoints stay null in cases that draw no pointer.
            Direction points = Direction.None;
            Vector? pstart = null;
            Vector? pend = null;
            int length;

            type = ObjectType.Tutorial;
            this.tutorial = tutorial;
            // The heading may be null; the layout adds heading height only when it is present.
            string ht = GetString(true);
            body = GetString(false);
            // Positions and sizes are whole units times 65536, so 0x8000 is half a unit. Pointer
            // endpoints are taken from pos as set here, before the layout below may shift pos by
            // the box size.
            switch (tutorial)
            {
                case GameProgress.Tutorial.Initial:
                    info[main].pos = new Vector(520.0f * 65536, 494.0f * 65536);
                    info[main].size.x = 16 * 65536;
                    points = Direction.Up;
                    break;

                case GameProgress.Tutorial.Enemy:
                    info[main].pos = new Vector(598.0f * 65536, 465.0f * 65536);
                    info[main].size.x = 15 * 65536;
                    points = Direction.Down;
                    flags |= Flags.Foreground;
                    // The pointer runs from x offset 5 to 3 on the anchor row, toward the enemy
                    // object with Id 9.
                    pstart = info[main].pos + new Vector(5.0f * 65536, 0);
                    pend = info[main].pos + new Vector(3.0f * 65536, 0);
                    target_object = Objects.GetId(9);
                    break;

                case GameProgress.Tutorial.Lives:
                    info[main].pos = new Vector(641.0f * 65536, 461.0f * 65536);
                    info[main].size = new Vector(10.0f * 65536, 6.0f * 65536);
                    flags |= Flags.Foreground;
                    pstart = info[main].pos + new Vector(5.0f * 65536, 0);
                    pend = info[main].pos + new Vector(1.0f * 65536, 0);
                    // Targets a screen position rather than a world point: the hearts position
                    // scaled to the screen, plus a fixed pixel offset.
                    target_scrpos = Player.HEARTS_POS * Global.ScreenScaleF + new Microsoft.Xna.Framework.Vector2(48.0f, 32.0f);
                    break;

                case GameProgress.Tutorial.TestTubes:
                    info[main].pos = new Vector(581.0f * 65536, 487.0f * 65536);
                    info[main].size.x = 10 * 65536;
                    points = Direction.Down;
                    flags |= Flags.Foreground;
                    pstart = info[main].pos + new Vector(7.0f * 65536, 0);
                    pend = info[main].pos + new Vector(5.0f * 65536, 0);
                    target_worldpos = new Vector(588 * 65536, 485 * 65536);
                    break;

                case GameProgress.Tutorial.ShowGatewayGun:
                    info[main].pos = new Vector(605 * 65536, 522 * 65536);
                    info[main].size.x = 16 * 65536;
                    points = Direction.Up;
                    // Uses size.y as it is at this point, before the layout recomputes the height.
                    pstart = info[main].pos + new Vector(7.0f * 65536, info[main].size.y);
                    pend = info[main].pos + new Vector(9.0f * 65536, info[main].size.y);
                    target_object = Objects.GetId(193);
                    break;

                case GameProgress.Tutorial.ExplainGatewayGun:
                    info[main].pos = new Vector(603 * 65536, 515 * 65536);
                    info[main].size.x = 20 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.GatewayBarrier:
                    // Left boxes keep this 6-unit height; the layout widens them and then moves
                    // pos left by the new width.
                    info[main].pos = new Vector(509 * 65536, 490.5f * 65536);
                    info[main].size.y = 6 * 65536;
                    points = Direction.Left;
                    flags |= Flags.Foreground;
                    pstart = info[main].pos + new Vector(-4.0f * 65536, 0);
                    pend = info[main].pos + new Vector(-6.0f * 65536, 0);
                    target_object = Objects.GetId(217);
                    break;

                case GameProgress.Tutorial.LaserBeam:
                    info[main].pos = new Vector(470 * 65536, 468 * 65536);
                    info[main].size.y = 8 * 65536;
                    points = Direction.Right;
                    break;

                case GameProgress.Tutorial.OneWayDoor:
                    info[main].pos = new Vector(370 * 65536, 507 * 65536);
                    info[main].size.y = 4 * 65536;
                    points = Direction.Right;
                    break;

                case GameProgress.Tutorial.MetalWall:
                    info[main].pos = new Vector(630.5f * 65536, 515.5f * 65536);
                    info[main].size.y = 4 * 65536;
                    points = Direction.Right;
                    // The pointer spans one unit on either side of the anchor, toward
                    // target_worldpos.
                    pstart = info[main].pos + new Vector(1.0f * 65536, 0);
                    pend = info[main].pos + new Vector(-1.0f * 65536, 0);
                    target_worldpos = new Vector(630.5f * 65536, 515 * 65536);
                    break;

                case GameProgress.Tutorial.LightSwitch:
                    info[main].pos = new Vector(518 * 65536, 635 * 65536);
                    info[main].size.x = 14 * 65536;
                    points = Direction.Down;
                    flags |= Flags.Foreground;
                    pstart = info[main].pos + new Vector(7.0f * 65536, 0);
                    pend = info[main].pos + new Vector(3.0f * 65536, 0);
                    target_object = Objects.GetId(268);
                    break;

                case GameProgress.Tutorial.Torch:
                    info[main].pos = new Vector(677.5f * 65536, 650 * 65536);
                    info[main].size.x = 20 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.ScalingGateway:
                    info[main].pos = new Vector(285 * 65536, 625 * 65536);
                    info[main].size.x = 20 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.Mirror:
                    info[main].pos = new Vector(1134 * 65536, 499 * 65536);
                    info[main].size.x = 18 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.TimeTravel0:
                    info[main].pos = new Vector(290 * 65536, 657 * 65536);
                    info[main].size.x = 22 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.TimeTravel1:
                    info[main].pos = new Vector(292 * 65536, 660 * 65536);
                    info[main].size.x = 18 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.TimeTravel2:
                    info[main].pos = new Vector(291 * 65536, 660 * 65536);
                    info[main].size.x = 20 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.TimeTravel3:
                    info[main].pos = new Vector(291 * 65536, 660 * 65536);
                    info[main].size.x = 20 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.RotationGateway:
                    info[main].pos = new Vector(1041 * 65536, 435 * 65536);
                    info[main].size.x = 22 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.JumpBoost:
                    // Placed by the player's x: below 800 uses the first spot. With no points
                    // direction, the 14 by 6 size is kept as set.
                    if (Objects.player.Pos.MainX < 800)
                        info[main].pos = new Vector(512.0f * 65536, 425.0f * 65536);
                    else
                        info[main].pos = new Vector(1001.0f * 65536, 610.0f * 65536);
                    info[main].size = new Vector(14.0f * 65536, 6.0f * 65536);
                    break;

                case GameProgress.Tutorial.ExtraLife:
                    // Chooses among six spots by x band (below 350, below 550, the rest) and then
                    // by y. For example, a player at (400, 650) takes the (473, 620) spot.
                    if (Objects.player.Pos.MainX < 350)
                    {
                        if (Objects.player.Pos.MainY < 500)
                            info[main].pos = new Vector(241.0f * 65536, 417 * 65536);
                        else
                            info[main].pos = new Vector(272 * 65536, 602 * 65536);
                    }
                    else if (Objects.player.Pos.MainX < 550)
                        if (Objects.player.Pos.MainY < 600)
                            info[main].pos = new Vector(420 * 65536, 561 * 65536);
                        else
                            info[main].pos = new Vector(473 * 65536, 620 * 65536);
                    else
                        if (Objects.player.Pos.MainY < 600)
                            info[main].pos = new Vector(930 * 65536, 562 * 65536);
                        else
                            info[main].pos = new Vector(673 * 65536, 739 * 65536);
                    info[main].size = new Vector(14.0f * 65536, 6.0f * 65536);
                    break;

                case GameProgress.Tutorial.ExtraEcho:
                    // Nested by x band and then y; spots that set scale 0x8000 draw the box at
                    // half scale. For example, a player at (900, 500) is past 870 but below 1000,
                    // so the box goes to (885, 565) at half scale.
                    if (Objects.player.Pos.MainX < 650)
                        if (Objects.player.Pos.MainY < 420)
                        {
                            info[main].pos = new Vector(408 * 65536, 410 * 65536);
                            info[main].scale = 0x8000;
                        }
                        else if (Objects.player.Pos.MainY < 600)
                            info[main].pos = new Vector(322 * 65536, 424 * 65536);
                        else
                            info[main].pos = new Vector(487 * 65536, 717 * 65536);
                    else if (Objects.player.Pos.MainX < 870)
                        if (Objects.player.Pos.MainY < 500)
                            info[main].pos = new Vector(850 * 65536, 416 * 65536);
                        else
                            if (Objects.player.Pos.MainY < 600)
                                info[main].pos = new Vector(792 * 65536, 576 * 65536);
                            else
                                info[main].pos = new Vector(739 * 65536, 636 * 65536);
                    else
                        if (Objects.player.Pos.MainX < 1000)
                        {
                            info[main].pos = new Vector(885 * 65536, 565 * 65536);
                            info[main].scale = 0x8000;
                        }
                        else
                        {
                            info[main].pos = new Vector(1026 * 65536, 552 * 65536);
                            info[main].scale = 0x8000;
                        }
                    info[main].size = new Vector(12 * 65536, 8 * 65536);
                    break;

                case GameProgress.Tutorial.ExtraTime:
                    // x decides first, and y matters only past 950: a player at (1000, 400) gives
                    // (1010, 374).
                    if (Objects.player.Pos.MainX < 500)
                        info[main].pos = new Vector(249 * 65536, 376 * 65536);
                    else if (Objects.player.Pos.MainX < 950)
                        info[main].pos = new Vector(866 * 65536, 585 * 65536);
                    else if (Objects.player.Pos.MainY < 450)
                        info[main].pos = new Vector(1010 * 65536, 374 * 65536);
                    else
                        info[main].pos = new Vector(1043 * 65536, 485 * 65536);
                    info[main].size = new Vector(12 * 65536, 8 * 65536);
                    break;

                case GameProgress.Tutorial.TimeSuit:
                    info[main].pos = new Vector(305 * 65536, 534 * 65536);
                    info[main].size = new Vector(14 * 65536, 8 * 65536);
                    break;

                case GameProgress.Tutorial.SavePoint:
                    info[main].pos = new Vector(688 * 65536, 523 * 65536);
                    info[main].size.x = 12 * 65536;
                    points = Direction.Down;
                    // The pointer sits on the box's right edge (x = size.x), running from 3 to 1
                    // units in y.
                    pstart = info[main].pos + new Vector(info[main].size.x, 3.0f * 65536);
                    pend = info[main].pos + new Vector(info[main].size.x, 1.0f * 65536);
                    target_object = Objects.GetId(348);
                    break;

                case GameProgress.Tutorial.PowerOrb:
                    info[main].pos = new Vector(556 * 65536, 488 * 65536);
                    info[main].size.x = 11 * 65536;
                    points = Direction.Up;
                    pstart = info[main].pos + new Vector(6.0f * 65536, info[main].size.y);
                    pend = info[main].pos + new Vector(8.0f * 65536, info[main].size.y);
                    target_object = Objects.GetId(366);
                    break;

                case GameProgress.Tutorial.HelpPoint:
                    info[main].pos = new Vector(675 * 65536, 469 * 65536);
                    info[main].size.x = 16 * 65536;
                    points = Direction.Up;
                    // The pointer sits at the right edge, running from -2 to -5 units in y from
                    // the anchor row.
                    pstart = info[main].pos + new Vector(info[main].size.x, -2.0f * 65536);
                    pend = info[main].pos + new Vector(info[main].size.x, -5.0f * 65536);
                    target_object = Objects.GetId(360);
                    break;

                case GameProgress.Tutorial.Multigun:
                    info[main].pos = new Vector(748 * 65536, 318 * 65536);
                    info[main].size.x = 18 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.Map:
                    info[main].pos = new Vector(520 * 65536, 495 * 65536);
                    info[main].size.x = 16 * 65536;
                    points = Direction.Up;
                    break;

                case GameProgress.Tutorial.Recharger:
                    info[main].pos = new Vector(668 * 65536, 523 * 65536);
                    info[main].size.y = 6 * 65536;
                    points = Direction.Right;
                    pstart = info[main].pos + new Vector(4.0f * 65536, info[main].size.y);
                    pend = info[main].pos + new Vector(6.0f * 65536, info[main].size.y);
                    target_worldpos = new Vector(673 * 65536, 531 * 65536);
                    break;

                case GameProgress.Tutorial.SideEnemy:
                    info[main].pos = new Vector(416 * 65536, 453 * 65536);
                    info[main].size.y = 6 * 65536;
                    points = Direction.Left;
                    pstart = info[main].pos + new Vector(info[main].size.x, 4.0f * 65536);
                    pend = info[main].pos + new Vector(info[main].size.x, 2.0f * 65536);
                    target_object = Objects.GetId(1252);
                    break;

                case GameProgress.Tutorial.EndOfDemo:
                    info[main].pos = new Vector(744 * 65536, 529 * 65536);
                    info[main].size.x = 16 * 65536;
                    info[main].size.y = 8 * 65536;
                    // Half scale. length is the width after applying that scale, so the pointer
                    // starts at the drawn right edge; offsets go through LongMultiply as they do
                    // in Render. With no points direction, this box takes the fixed-size layout.
                    info[main].scale = 0x8000;
                    length = Global.LongMultiply(info[main].size.x, info[main].scale);
                    pstart = info[main].pos + new Vector(length, 3.0f * 65536);
                    pend = info[main].pos + new Vector(length, 1.0f * 65536);
                    target_object = Objects.GetId(1309);
                    break;

                case GameProgress.Tutorial.AimView:
                    info[main].pos = new Vector(615 * 65536, 493 * 65536);
                    info[main].size.y = 3 * 65536;
                    points = Direction.Right;
                    break;

                case GameProgress.Tutorial.Shortcut:
                    info[main].pos = new Vector(562 * 65536, 504 * 65536);
                    info[main].size.x = 13 * 65536;
                    points = Direction.Up;
                    break;

                case GameProgress.Tutorial.MirrorFineTune:
                    info[main].pos = new Vector(1111 * 65536, 503 * 65536);
                    info[main].size.x = 13 * 65536;
                    points = Direction.Down;
                    break;

                case GameProgress.Tutorial.Wander:
                    info[main].pos = new Vector(333 * 65536, 661 * 65536);
                    info[main].size.x = 9 * 65536;
                    points = Direction.Up;
                    break;
            }

            // Body line height, 0.75 of a unit.
            int lineHeight = 0x0C000;
            List<string> lines = null;

            // Up/Down boxes keep the width from the case and sum their height from the text.
            if ((points & Direction.Up) != 0 || (points & Direction.Down) != 0)
            {
                // Wrap width in text pixels at 32 per unit, minus a 1-unit margin on each side; a
                // box whose MainX is 16 wraps at 448.
                int max_length = 32 * (info[main].size.MainX - 2);
                // Height is 2 units of margin, then a 0.5-unit gap plus 1.25 units per heading
                // line, then 0.75 units per body line.
                info[main].size.y = 2 * 65536;
                if (ht != null)
                {
                    heading = TextMan.LineBreak(Global.gamefont, ht, TEXT_HEADING_SIZE,
                        max_length);
                    info[main].size.y += 0x8000 + heading.Count * 0x14000;
                }
                lines = TextMan.LineBreak(Global.gamefont, body, TEXT_BODY_SIZE,
                    max_length);
                // Must run before the lines are counted, since it may insert blank lines.
                CheckLineSpacing(lines);
                info[main].size.y += lineHeight * lines.Count;
                // Adding 32767 and then clearing the low 16 bits rounds to a whole unit, with an
                // exact half rounding down. One heading line with 2 body lines gives 5.25, rounded
                // to 5; with 4 body lines it gives 6.75, rounded to 7.
                info[main].size.y += 32767;
                info[main].size.y &= ~65535;
                // Up shifts the box so it ends at the anchor's y instead of starting there; Up and
                // Down together centre it vertically; Down alone leaves pos unchanged.
                if ((points & Direction.Up) != 0)
                {
                    if ((points & Direction.Down) != 0)
                        info[main].pos.y -= info[main].size.y / 2;
                    else
                        info[main].pos.y -= info[main].size.y;
                }
            }
            else if ((points & Direction.Left) != 0 || (points & Direction.Right) != 0)
            {
                // Starts at 96 so the first width tried is 128 pixels; each pass adds 32 (one
                // unit) and rewraps until the body fits.
                length = 96;
                do
                {
                    length += 32;
                    lines = TextMan.LineBreak(Global.gamefont, body, TEXT_BODY_SIZE,
                        length);
                    CheckLineSpacing(lines);
                }
                // Fit test: the body lines at 0.75 unit each must not exceed the fixed height
                // minus 1.5 units. A height of 6 units allows 6 lines, 4 units allows 3, and 3
                // units allows 2.
                while (lineHeight * lines.Count >
                    (info[main].size.y - (32768 + 65536)));
                if (ht != null)
                {
                    // Here the heading stays a single unwrapped line.
                    heading = new List<string>();
                    heading.Add(ht);
                }

                // 2048 is 65536/32, so the width is length/32 units plus 2 units of margin: a
                // length of 128 gives 6 units.
                info[main].size.x = length * 2048 + 2 * 65536;
                // Left places the box to the left of the anchor; Left and Right together centre it
                // horizontally.
                if ((points & Direction.Left) != 0)
                {
                    if ((points & Direction.Right) != 0)
                        info[main].pos.x -= info[main].size.x / 2;
                    else
                        info[main].pos.x -= info[main].size.x;
                }
            }
            else
            {
                // Fixed-size boxes only wrap their text; no line-spacing pass runs here, and the
                // size stays as the case set it.
                int max_length = 32 * (info[main].size.MainX - 2);
                lines = TextMan.LineBreak(Global.gamefont, body, TEXT_BODY_SIZE,
                    max_length);
                if (ht != null)
                {
                    heading = TextMan.LineBreak(Global.gamefont, ht, TEXT_HEADING_SIZE,
                        max_length);
                }
            }
            // Rebuilds body as one string for RenderText, with each line followed by a newline.
            body = "";
            for (int i = 0; i < lines.Count; i ++)
                body += lines[i] + '\n';
            Global.gamefont.MeasureString(body);

            // Only cases that set pstart get a pointer; each of those cases also sets pend.
            if (pstart != null)
                CreatePointer((Vector)pstart, (Vector)pend);		
		}

        /// <summary>
        /// Keeps a blank line above and below each line that holds a {,} or {+} marker, but only
        /// when keys are not in use. The list is edited in place, so the caller's line count and
        /// box height include the blanks.
        /// </summary>
        private void CheckLineSpacing(List<string> lines)
        {
            if (Input.keysused)
                return;
            for (int i = 0; i < lines.Count; i ++)
            {
                if (lines[i].Contains("{,}") || lines[i].Contains("{+}"))
                {
                    // Inserting after the line first leaves index i on the marker line.
                    if (i < lines.Count - 1 && lines[i + 1] != "")
                        lines.Insert(i + 1, "");
                    // Inserts at i and then steps i on, so i still points at the marker, and the
                    // loop's increment moves past the blank after it. For example, [a, {+}x, b]
                    // becomes [a, "", {+}x, "", b].
                    if (i > 0 && lines[i - 1] != "")
                        lines.Insert(i++, "");
                }
            }
        }

        /// <summary>
        /// Builds the text key from the tutorial's number padded to two digits: value 5 gives
        /// TUT_05, or TUT_05_HEADING for the heading. AimView's body picks a _KEYS or _PAD variant
        /// by Input.keysused.
        /// </summary>
        private string GetString(bool heading)
        {
            string id = ((int)tutorial).ToString("00");
            if (heading)
                return TextMan.GetText("TUT_" + id + "_HEADING");
            else if (tutorial == GameProgress.Tutorial.AimView)
            {
                if (Input.keysused)
                    return TextMan.GetText("TUT_" + id + "_KEYS");
                else
                    return TextMan.GetText("TUT_" + id + "_PAD");
            }
            else
                return TextMan.GetText("TUT_" + id);
        }	

		/// <summary>
		/// Sets FadeOut once the tutorial's goal is met, then lets the base update do the fading;
		/// the box asks for deletion once alpha reaches 0.
		/// </summary>
		public override UpdateAction Update()
		{
            switch (tutorial)
            {
                case GameProgress.Tutorial.Enemy:
                    // Relies on target_object having been set in the constructor to the object
                    // with Id 9.
                    Enemy enemy = target_object as Enemy;
                    if (enemy.IsDead)
                        FadeOut = true;
                    break;

                case GameProgress.Tutorial.ShowGatewayGun:
                    // Fades once the gateway item has been collected.
                    if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
                        FadeOut = true;
                    break;

                case GameProgress.Tutorial.ExplainGatewayGun:
                    // Fades once the normal gateway reports Valid.
                    if (Gateway.list[(int)GateSelector.Type.Normal].Valid)
                        FadeOut = true;
                    break;

                case GameProgress.Tutorial.TimeTravel0:
                    // TimeTravel0 waits for the first time-travel gate and TimeTravel1 for the
                    // second, each only while time travel is the selected gate type.
                    if (GateSelector.Selected == (int)GateSelector.Type.TimeTravel && Gateway.list[GateSelector.Selected].gates[0] != null)
                        FadeOut = true;
                    break;

                case GameProgress.Tutorial.TimeTravel1:
                    if (GateSelector.Selected == (int)GateSelector.Type.TimeTravel && Gateway.list[GateSelector.Selected].gates[1] != null)
                        FadeOut = true;
                    break;

                case GameProgress.Tutorial.TimeTravel2:
                    if (GateSelector.Selected == (int)GateSelector.Type.TimeTravel && Gateway.list[GateSelector.Selected].gates[1] != null)
                    {
                        // Fades once the other gate's time is later than the current game time.
                        int? time = Gateway.GetOtherTime();
                        if (time.Value > Global.gametime)
                            FadeOut = true;
                    }
                    break;

                case GameProgress.Tutorial.PowerOrb:
                    Orb orb = target_object as Orb;
                    // Fades once the orb has a collect time.
                    if (orb.CollectTime != null)
                        FadeOut = true;
                    break;

                case GameProgress.Tutorial.EndOfDemo:
                    // Fades once trial mode has ended.
                    if (!Global.IsTrialMode)
                        FadeOut = true;
                    break;
            }

            base.Update();

            if (alpha == 0)
                return UpdateAction.Delete;
            else
                return UpdateAction.None;
		}

        private delegate void RenderMethod(SpriteBatch batch, Map.Mapping mapping);

        public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            // Heading lines are centred at half the width, starting 1 unit down and spaced 1.25
            // units apart, with 0.5 unit extra before the body; these are the same amounts the
            // Up/Down layout adds to the height.
            base.Render(batch, mapping, time);

            int ofy = 0x10000;

            if (heading != null)
            {
                // Dividing by Vector.MAIN_SCALE turns the fixed-point box scale into a float
                // factor for the text.
                float scale = TEXT_HEADING_SIZE * info[main].scale / (float)Vector.MAIN_SCALE;
                for (int i = 0; i < heading.Count; ++i)
                {
                    Vector htoffset = new Vector(info[main].size.x / 2, ofy);
                    // Offsets are scaled by the box scale, so half-scale boxes lay out at half
                    // size.
                    htoffset = htoffset.LongMultiply(info[main].scale);
                    Vector p = info[main].pos + htoffset;
                    RenderCentredText(batch, mapping, heading[i], p,
                        scale);

                    ofy += 0x14000;
                }
                ofy += 0x8000;
            }

            if (body != null)
            {
                // The body starts 1 unit in from the left, matching the 1-unit margin in the wrap
                // width.
                Vector txtoffset = new Vector(1 * 65536, ofy);
                txtoffset = txtoffset.LongMultiply(info[main].scale);
                Vector txtpos = info[main].pos + txtoffset;
                float txtscale = TEXT_BODY_SIZE * info[main].scale / (float)Vector.MAIN_SCALE;
                RenderText(batch, mapping, body, txtpos,
                    txtscale);
            }
        }
    }
}

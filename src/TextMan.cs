/*
 * Stores the game's English strings in a static table keyed by label, and draws, measures and
 * wraps those strings with inline button glyphs. GetText returns the text for a label. DrawText
 * and MeasureText both scan the text for three-character "{x}" tokens: ordinary runs use the
 * caller's font, while the middle character of each token is drawn from a glyph font picked from
 * Input.keysused. DrawText calls MeasureText first when alignment flags are set, and LineBreak
 * calls MeasureText to find wrap points. Input.keysused is read afresh on every call, so
 * measuring, wrapping and drawing should happen under the same input mode or the widths will
 * disagree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
    /// <summary>
    /// Static helper: the string table is filled once by the static constructor and then only read.
    /// </summary>
    static class TextMan
    {
        /// <summary>
        /// Bit flags that can be combined with |. DrawText tests each alignment bit on its own, so
        /// setting both HorCentre and HorRight adds both offsets, which is one and a half widths.
        /// </summary>
        public enum DrawFlags
        {
            /// <summary>
            /// None makes DrawText skip measuring and draw with pos as the top-left origin.
            /// </summary>
            None = 0,
            HorCentre = 1,
            HorRight = 2,
            VerCentre = 4,
            VerBottom = 8,
            /// <summary>
            /// Value 5; it sets both centring bits, so the text is centred on pos on both axes.
            /// </summary>
            Centred = HorCentre | VerCentre,
            /// <summary>
            /// Value 6; right-aligned horizontally and centred vertically.
            /// </summary>
            Right = HorRight | VerCentre,
            /// <summary>
            /// No code in this file tests this bit. Passing it alone still makes DrawText measure
            /// the text, because any value other than None does, but pos is not moved.
            /// </summary>
            ComputeHeight = 16,
        }

        /// <summary>
        /// Maps a label to its display text. It is built once in the static constructor and never
        /// changed afterwards.
        /// </summary>
        static Dictionary<string, string> table;

        /// <summary>
        /// Runs once, before the first use of TextMan. Dictionary.Add throws on a duplicate key,
        /// and an exception here makes the whole type unusable, so every label added below must be
        /// unique.
        /// </summary>
        static TextMan()
        {
            // Braces in the values mark button tokens of exactly three characters: '{', one glyph
            // character, then one closing character. DrawText and MeasureText skip all three
            // together, and the glyph character is looked up in the button font, not in the text
            // font.
            table = new Dictionary<string, string>();

            table.Add("PRESS_START", "Press START");
            table.Add("TUT_00_HEADING", "Welcome to Gateways!");
            // "{o}" is the one token the drawing code rewrites: its character is turned into a
            // space before being measured and drawn from the button font.
            table.Add("TUT_00", "Use {o} to move Ed around and {'} to jump.\n\nHold {'} to jump higher.");
            table.Add("TUT_01", "Watch out for escaped experiments!\n\nJump on their heads to destroy their protective domes and kill them.");
            table.Add("TUT_02", "If you get hit then you'll lose a life.\n\nIf you run out of lives then it's game over.");
            table.Add("TUT_03", "Be careful not to land on broken test tubes.");
            table.Add("TUT_04", "You'll find many power ups and crazy inventions on your travels!\n\nThis is the gateway gun, pick it up and you'll automatically equip it.");
            table.Add("TUT_05", "Use {\"} to aim the gateway gun.\n\nFire one gateway with {,} and another with {+}.\n\nYou can then walk through one gateway and come out the other.\n\nPress {)} to cancel any gateways you have open.");

            table.Add("TUT_06", "This is a gateway barrier.\n\nAny open gateways will be closed if you pass through it.");
            table.Add("TUT_07", "Don't worry, this laser beam won't hurt you!\n\nSome objects in Ed's lab such as doors and platforms are activated by guiding a laser beam towards a target.\n\nLasers can also pass through gateways!");
            table.Add("TUT_08", "If you find yourself trapped you can fire a gateway through the blue side of a door.");
            table.Add("TUT_09", "You can only put gateways on concrete walls, not metal.");
            table.Add("TUT_10", "These panels are activated by light and will normally open a door.");
            table.Add("TUT_11_HEADING", "You found the torch!");
            table.Add("TUT_11", "Press {*} to make Ed hold the torch in front of him.\n\nMove {\"} to aim the torch.");
            table.Add("TUT_12_HEADING", "You found the\nresizing gateway gun!");
            table.Add("TUT_12", "Use {!} to change between your different guns.\n\nWith the resizing gun equiped {,} will place a small gateway and {+} will place a large gateway.\n\nWalking through will now make Ed grow or shrink.");
            table.Add("TUT_13_HEADING", "You found the mirror!");
            table.Add("TUT_13", "Press {-} to make Ed hold the mirror in front of him.\n\nMove {\"} to angle the mirror.");
            table.Add("TUT_14_HEADING", "You found the time travel gateway gun!");
            table.Add("TUT_14", "This gun works a little differently to the others.\n\nYou must place the gateways using {,} first and then {+}\n\nTry placing one now using {,}");
            table.Add("TUT_15", "The bar at the top of the screen is the time bar.\n\nPlace the second gateway with {+} just before it's full.");
            table.Add("TUT_16", "This gateway now connects to the first at the TIME the first gateway was placed.\n\nYou can see your past self on the other side, be careful not to come into contact with him or you will cause a paradox.");
            table.Add("TUT_17", "With time travelling gateways created you will not be able to change your equiped gateway gun.\n\nHowever, you can still press {)} to cancel the gateways and immediately end the time travel effect.");
            table.Add("TUT_18_HEADING", "You found the rotation gateway gun!");
            table.Add("TUT_18", "With this gun you can change the direction of gravity.\n\nTry putting a gateway on a wall and a gateway on the ceiling then walking through.");
            table.Add("TUT_19_HEADING", "You found a jump boost!");
            table.Add("TUT_19", "Now you can jump even higher.");
            table.Add("TUT_20_HEADING", "Maximum life increased!");
            table.Add("TUT_20", "You can now take another hit before it's game over.");
            table.Add("TUT_21_HEADING", "Extra echo!");
            table.Add("TUT_21", "You can now travel back in time once more to create another past echo.");
            table.Add("TUT_22_HEADING", "Extra time!");
            table.Add("TUT_22", "You can now travel further back in time by waiting longer to place the second time gateway.");
            table.Add("TUT_23_HEADING", "You found the time suit!");
            table.Add("TUT_23", "Wearing this you don't need to worry about colliding with your past echoes, it won't cause a paradox.");
            table.Add("TUT_24", "This is a save point.\n\nPassing it will save your game.");
            table.Add("TUT_25", "This is a power orb.\n\nCollect orbs to spend at help points.");
            // The help point costs are joined into the string when the table is built, so the text
            // shows whatever the HelpPoint constants held at that point.
            table.Add("TUT_26", "You'll find help points beside all tricky problems.\n\nFor " + HelpPoint.CAN_SOLVE_COST + " power orbs you can activate the machine by pressing {&}.  If the light on it goes red you will need to find a new power up to solve the puzzle.\n\nIf the light goes green then you can spend a further " + HelpPoint.SOLUTION_COST + " power orbs by pressing {&} and the help point will show you how to solve the puzzle.");
            table.Add("TUT_27_HEADING", "You found the multi gun!");
            table.Add("TUT_27", "You can now use all the gateway guns at the same time.\n\nOnce you place a time travel gateway you still won't be able to change guns so you'll need to place the other gateways first.");
            table.Add("TUT_28", "If you get lost then press {#} to bring up the map.\n\nIt shows you where you should head next and where there are puzzles which haven't been solved yet that could lead to power ups.");
            table.Add("TUT_29", "Some enemies are next to a recharge station which keeps healing them.\n\nYou'll need some help to destroy them.");
            table.Add("TUT_30", "What's going on here, he seems to be confused about which way is up.\n\nIt's going to be difficult to jump on his head.");
            table.Add("TUT_31", "This is the end of the demo.\n\nActivate this help point to buy the full game which features time travel and rotation gateway guns, loads of puzzles and much more!");
            table.Add("TUT_32_KEYS", "Hold {$} to look where you're aiming.");
            table.Add("TUT_32_PAD", "Look where you're aiming by clicking {o}.");
            table.Add("TUT_33", "You've just opened up a shortcut back to the centre of the map!");
            table.Add("TUT_34", "With the mirror active hold down {-} to rotate it freely.");
            table.Add("TUT_35", "There are many power ups hidden around Ed's lab.\n\nWandering off the beaten track can reap great rewards.");

            table.Add("THOUGHT_00", "...oh my head!\n\nWhere am I,...\n\nWhat am I doing in the lab?\n\nOh no, has someone broken in?\n\nI can't remember anything, I hope the gateway guns are safe.\n\nI'd better check out what's happened here.");
            // The "#" pieces are ordinary characters to this class; none of the methods here split
            // on them or treat them specially.
            table.Add("THOUGHT_01", "A monkoid,... what's it doing roaming around!\n\nHe should be in storage, someone must have set him free.\n\nSomeone's stolen my gateway guns haven't they.\n" + "#" + "\nI knew it, my life's work, gone just like that.");
            table.Add("THOUGHT_02", "What is that door doing locked?\n\nWhy would someone lock me in here?\n\nI need to get back up to the command centre to sort this mess out but I can't get through that door!");
            table.Add("THOUGHT_03", "There's a little gap here.  I'm pretty sure that wasn't there before, someone must have tunnelled it out.\n\nGiven where it is it must lead through to the warehouse,... weird.");
            table.Add("THOUGHT_04", "My gateway gun, it hasn't been stolen!\n\nWhy would someone just leave it lying around like this?\n\nAt least this will help me get around the lab.\n" + "#" + "\nI wonder if the other guns are just lying around!");
            table.Add("THOUGHT_05", "It looks like someone has been messing around with my experiments. This laser switch has been wired up to open the door.\n\nWhy would someone do this?\n\nI feel like I'm trapped in here like a lab rat!"); 
            table.Add("THOUGHT_06", "Looks like I've no choice but to head down into the basement.\n" + "#" + "\nIt's pretty dark down there though, I just hope I can find my other gateway guns somewhere.");
            table.Add("THOUGHT_07", "Ah, a torch, that should help me find my way around down here.");
            table.Add("THOUGHT_08", "The resizing gateway gun!  It's still here as well.\n" + "#" + "\nThis is odd, it feels like I'm being toyed with.\n" + "#" + "\nWhy would anyone lock me away but leave a trail of objects that gradually let me progress further.\n\nIt's as though someone is playing a game with me.\n" + "#" + "\nAt least now I'll be able to get through those small corridors.");
            table.Add("THOUGHT_09", "How curious, some of my equipment has been shrunk down and placed in here.\n" + "#" + "\nSomeone has obviously been playing around with the resizing gateway gun.");
            table.Add("THOUGHT_10", "My shaving mirror, I wasn't expecting to find that all the way along here.\n" + "#" + "\nI should be able to keep my face looking neat and tidy now.\n" + "#" + "\nActually, this could help me deflect laser beams...");
            table.Add("THOUGHT_11", "Finally, the time travel gateway gun.  This should help me out a lot.\n" + "#" + "\nI should be able to get past that door blocking my way to the command centre now.\n" + "#" + "\nIf I stand on the switch to open the door and travel back in time I should be able to slip through.");
            table.Add("THOUGHT_12", "The lift here has been removed, how am I going to get up to the command centre now!\n" + "#" + "\nI guess if the other gateway guns were left lying around I can probably find the rotation gun somewhere.");
            table.Add("THOUGHT_13", "It looks like that door will only open if both laser switches are activated but there's only one laser in here.\n\nHow on earth am I going to do that!");
            table.Add("THOUGHT_14", "The rotation gateway gun is down there!  That's it, I've found all of the gateway guns.\n\nThat missing lift won't trouble me now, I'll just walk up the wall.");
            table.Add("THOUGHT_15", "Looks like another situation for the time travel gateway gun here.\n" + "#" + "\nThis seems complicated though, I'll need to be careful about avoiding my past echoes.\n" + "#" + "\nI wonder if my time suit has been left around somewhere.\n" + "#" + "\nWith that on I wouldn't need to worry about my past echoes."); 
            table.Add("THOUGHT_16", "I'm nearly there!  Once I get to the command centre I'll be able to look over the CCTV feed and see what's been going on.\n" + "#" + "\nI just wonder who I'm going to find there, I feel like I'm being watched.");

            // Here "{&}" is a button token placed at the very start of the text, so the drawn line
            // begins with a glyph and the text chunk before it is empty.
            table.Add("HELPPOINT_INFO_00", "{&} - Is this solvable? (" + HelpPoint.CAN_SOLVE_COST + " orbs)");
            table.Add("HELPPOINT_INFO_01", "You need to find something else\nto finish this puzzle");
            table.Add("HELPPOINT_INFO_02", "{&} - Buy solution (" + HelpPoint.SOLUTION_COST + " orbs)");
            table.Add("HELPPOINT_INFO_03", "To purchase the solution please\nkill all nearby enemies");
            table.Add("HELPPOINT_INFO_04", "Press {&} to view solution");
            table.Add("HELPPOINT_INFO_05", "Press {&} again to confirm");
            table.Add("HELPPOINT_INFO_06", "Press {&} to unlock full game");
            table.Add("HELPPOINT_0032", "A gap too far");
            table.Add("HELPPOINT_0185", "Round and round");
            table.Add("HELPPOINT_0360", "Switch in time");
            table.Add("HELPPOINT_0361", "The beast");
            table.Add("HELPPOINT_0362", "Momentum");
            table.Add("HELPPOINT_0363", "Room of many switches");
            table.Add("HELPPOINT_0443", "Speed demon");
            table.Add("HELPPOINT_0444", "Laser above");
            table.Add("HELPPOINT_0445", "Scaling great heights");
            table.Add("HELPPOINT_0446", "Long distance laser");
            table.Add("HELPPOINT_0450", "Mini me");
            table.Add("HELPPOINT_0451", "Laser switch");
            table.Add("HELPPOINT_0463", "Big boy");
            table.Add("HELPPOINT_0464", "Shafted!");
            table.Add("HELPPOINT_0465", "A matter of timing");
            table.Add("HELPPOINT_0466", "Fast door");
            table.Add("HELPPOINT_0467", "Through the keyhole");
            table.Add("HELPPOINT_0471", "Shed some light");
            table.Add("HELPPOINT_0472", "Monkey block");
            table.Add("HELPPOINT_0473", "Deflected");
            table.Add("HELPPOINT_0474", "Distant light");
            table.Add("HELPPOINT_0475", "Multi switch");
            table.Add("HELPPOINT_0476", "Double light");
            table.Add("HELPPOINT_0534", "Tiny laser");
            table.Add("HELPPOINT_0625", "Laser guidance");
            table.Add("HELPPOINT_0626", "Gravity of the situation");
            table.Add("HELPPOINT_0627", "Tricky angle");
            table.Add("HELPPOINT_0628", "Door on high");
            table.Add("HELPPOINT_0656", "The high jump");
            table.Add("HELPPOINT_0664", "U-bend #1");
            table.Add("HELPPOINT_0665", "U-bend #2");
            table.Add("HELPPOINT_0666", "Light from above");
            table.Add("HELPPOINT_0667", "Trapped!");
            table.Add("HELPPOINT_0668", "Metal corridor");
            table.Add("HELPPOINT_0669", "Time shuffle");
            table.Add("HELPPOINT_0670", "Topsy turvy");
            table.Add("HELPPOINT_0675", "Need a lift?");
            table.Add("HELPPOINT_0676", "Nested doors");
            table.Add("HELPPOINT_0692", "Time's up");
            table.Add("HELPPOINT_0718", "If you hold that there...");
            table.Add("HELPPOINT_0719", "Double laser");
            table.Add("HELPPOINT_0736", "Switch run");
            table.Add("HELPPOINT_0772", "Switch mix");
            table.Add("HELPPOINT_0815", "Twist and shout");
            table.Add("HELPPOINT_0822", "Careful co-ordination");
            table.Add("HELPPOINT_0851", "Little door");
            table.Add("HELPPOINT_0856", "Floor to ceiling");
            table.Add("HELPPOINT_0857", "Light the way");
            table.Add("HELPPOINT_0861", "Long way round");
            table.Add("HELPPOINT_0865", "The metal shaft");
            table.Add("HELPPOINT_0879", "Boxed laser");
            table.Add("HELPPOINT_0894", "Risky ride");
            table.Add("HELPPOINT_0901", "Hole in the wall");
            table.Add("HELPPOINT_0958", "On reflection");
            table.Add("HELPPOINT_0973", "A different perspective");
            table.Add("HELPPOINT_0991", "Dancing on the ceiling");
            table.Add("HELPPOINT_1015", "Splitting the laser");
            table.Add("HELPPOINT_1023", "Round the clock");
            table.Add("HELPPOINT_1309", "Buy Gateways");
            table.Add("HELPPOINT_1396", "Multiness");
            table.Add("HELPPOINT_1397", "Double dilemma");
            table.Add("HELPPOINT_1399", "Wall switch");

            table.Add("MAP_KEY_YOUAREHERE", "You are here");
            table.Add("MAP_KEY_NEXTOBJECTIVE", "Next objective");
            table.Add("MAP_KEY_SAVEPOINT", "Save point");
            table.Add("MAP_KEY_HELPPOINT", "Help point");
            table.Add("MAP_KEY_UNSOLVED", "(puzzle unsolved)");
            table.Add("MAP_KEY_UNSOLVABLE", "(puzzle unsolvable)");
            table.Add("MAP_KEY_SOLVABLE", "(puzzle solvable)");

            table.Add("MENU_STARTGAME", "Start game");
            table.Add("MENU_CONTINUE", "Continue");
            table.Add("MENU_OPTIONS", "Options");
            table.Add("MENU_CONTROLS", "Controls");
            table.Add("MENU_HELP", "Help");
            table.Add("MENU_OTHERGAMES", "Other games");
            table.Add("MENU_BUYGAME", "Unlock full game");
            table.Add("MENU_QUIT", "Quit to dashboard");
            table.Add("MENU_RESUME", "Return to game");
            table.Add("MENU_EXIT", "Exit to main menu");
            table.Add("MENU_SOUNDVOL", "Sound volume");
            table.Add("MENU_MUSICVOL", "Music volume");
            table.Add("MENU_RUMBLE", "Rumble");
            table.Add("MENU_AUTOSAVE", "Auto save");
            table.Add("MENU_DIFFICULTY", "Difficulty");
            table.Add("MENU_DIFF_NORMAL", "Normal");
            table.Add("MENU_DIFF_HARD", "Hard");
            table.Add("MENU_DIFF_MESSAGE", "(change from main menu)");
            table.Add("MENU_FULLSCREEN", "Fullscreen");
            table.Add("MENU_SCREENSIZE", "Screen size");
            table.Add("MENU_RECOMMENDED", "(recommended)");

            table.Add("CONTROLS_MAP", "Map");
            table.Add("CONTROLS_PAUSE", "Pause");
            table.Add("CONTROLS_INTERACT", "Interact");
            table.Add("CONTROLS_JUMP", "Jump");
            table.Add("CONTROLS_MOVE", "Move");
            table.Add("CONTROLS_AIM_VIEW", "Aim\nview");
            table.Add("CONTROLS_PRIMARY_GATEWAY", "Primary\ngateway");
            table.Add("CONTROLS_SECONDARY_GATEWAY", "Secondary\ngateway");
            table.Add("CONTROLS_AIM", "Aim");
            table.Add("CONTROLS_CANCEL_GATEWAYS", "Cancel\ngateways");
            table.Add("CONTROLS_CHECK_AIM", "(click to check aim)");
            table.Add("CONTROLS_TORCH", "Hold torch");
            table.Add("CONTROLS_SELECT_GATEWAY", "Select\ngateway");
            table.Add("CONTROLS_MIRROR", "Hold mirror");

            table.Add("HELP_PAGE0", "Escape Ed's laboratory by finding power ups that let you explore further and reach the exit.");
            table.Add("HELP_PAGE1", "The gateway gun");
            table.Add("HELP_PAGE1_00", "Use the gateway gun to place two gateways which are connected together. By walking through one you will emerge from the other.");
            table.Add("HELP_PAGE1_01", "Momentum is preserved travelling through gateways. By falling through a gateway on the floor you will be propelled from one on the wall.");
            table.Add("HELP_PAGE2", "The resizing gun");
            table.Add("HELP_PAGE2_00", "The resizing gun lets you place two gateways of different sizes.\n\nBy travelling through the large gateway you will emerge from the small gateway at half the size. Similarly, if you travel through the small gateway you will emerge from the large gateway at double the size.");
            table.Add("HELP_PAGE3", "The time travel gun");
            table.Add("HELP_PAGE3_00", "The time travel gun lets you travel back in time to encounter past echoes of yourself.\n\nYou must place the exit gateway first.");
            table.Add("HELP_PAGE3_01", "When the entry gateway is placed it connects up with the exit at the TIME the exit gateway was placed. The amount of time taken to place the second gateway determines how far back in time you will travel by going through.");
            table.Add("HELP_PAGE4_00", "When the exit gateway is placed the time bar starts to extend. You must place the entry gateway before the bar fills or the gateways will be cancelled. If you find you don't have enough time then you can find power ups around the lab that extend the maximum time bar length.");
            table.Add("HELP_PAGE4_01", "Time bar");
            table.Add("HELP_PAGE4_02", "Maximum length");
            table.Add("HELP_PAGE4_03", "Once the second gateway is placed the cursor on the time bar will slowly advance, this indicates where you are in the time slip.");
            table.Add("HELP_PAGE5_00", "The green left hand side of the time bar represents the past, where travelling through the first gateway will take you into the future.\nThe blue right hand side of the time bar represents the future, where travelling through the second gateway will take you into the past.");
            table.Add("HELP_PAGE5_01", "Past segment");
            table.Add("HELP_PAGE5_02", "Future segment");
            table.Add("HELP_PAGE5_03", "This bar represents where you currently are");
            table.Add("HELP_PAGE5_04", "Travelling through the first gateway would take you here");
            table.Add("HELP_PAGE6_00", "When the time bar cursor moves from the green into the blue your past echo will place the second gateway and the first one will disappear.");
            table.Add("HELP_PAGE6_01", "By continually travelling through the second gateway and going back in time you will create more past echoes of yourself. You can only do this a limited numer of times but you can find power ups around the lab that allow you to create more past echoes.");
            table.Add("HELP_PAGE7_00", "Use your past echoes to stand on switches or deflect laser beams with the mirror. By working with your past echoes you can stand on multiple switches or deflect a laser multiple times.");
            table.Add("HELP_PAGE7_01", "Lasers can also pass through time gateways and travel in time in the same way they can pass through the other gateways.");
            table.Add("HELP_PAGE8", "The rotation gun");
            table.Add("HELP_PAGE8_00", "The rotation gun looks much like the first gateway gun but gravity shifts to however the world appears on the opposite side when you travel through a gateway.\n\nThis allows you to walk on walls and ceilings.");

            table.Add("SAVE", "Save");
            table.Add("NEWGAME", "New Game");
            table.Add("COMPLETE", "Complete");
            table.Add("ORBS", "Orbs");
            table.Add("DELETE_SAVE", "Delete save");
            table.Add("ARE_YOU_SURE", "Are you sure?");
            table.Add("YES", "Yes");
            table.Add("NO", "No");

            table.Add("UPSELL_TITLE", "Buy the full version of Gateways now!");
            table.Add("UPSELL_00", "- Solve fiendish puzzles with Gateway technology");
            table.Add("UPSELL_01", "- Walk on walls and ceilings with gravity changing gateways");
            table.Add("UPSELL_02", "- Cooperate with past echoes using time travel gateways");
            table.Add("UPSELL_03", "- Grow big or shrink small with resizing gateways");
            table.Add("UPSELL_04", "- Solve the mystery of Ed's predicament");
        }

        /// <summary>
        /// Returns null rather than throwing when the label is missing, so callers must check for
        /// null before measuring or drawing the result.
        /// </summary>
        public static string GetText(string label)
        {
            // Checks for the key first so that a missing label reaches the null return instead of
            // making the indexer throw KeyNotFoundException.
            if (table.ContainsKey(label))
            {
                return table[label];
            }
            return null;
        }

        /// <summary>
        /// Convenience overload: it turns a single scale into an equal X and Y scale and passes
        /// everything on to the Vector2 overload.
        /// </summary>
        public static void DrawText(SpriteFont font, SpriteBatch batch, string text, Vector2 pos, Color color, float angle, float scale, DrawFlags flags)
        {
            DrawText(font, batch, text, pos, color, angle, new Vector2(scale), flags);
        }

        /// <summary>
        /// Draws text starting at pos, rotated by angle, and puts button glyphs inline wherever a
        /// "{x}" token appears. When flags are set, pos is first shifted by the size from
        /// MeasureText so that pos becomes the chosen anchor point instead of the top-left corner.
        /// The text parameter is cut down locally as each token is used; the caller's string is not
        /// changed.
        /// </summary>
        public static void DrawText(SpriteFont font, SpriteBatch batch, string text, Vector2 pos, Color color, float angle, Vector2 scale, DrawFlags flags)
        {
            // Every channel is set to the text colour's alpha, so glyphs keep the text's opacity
            // but not its hue.
            Color buttonColor = new Color(color.A, color.A, color.A, color.A);

            SpriteFont buttonFont;
            Vector2 buttonScale;

            // Picks the glyph font from the current input mode. MeasureText makes the same choice,
            // which keeps alignment and wrap widths in line with what is drawn.
            if (!Input.keysused)
            {
                buttonFont = ContentStore.Objects.controller_buttons;
                buttonScale = scale;
            }
            else
            {
                buttonFont = ContentStore.Objects.keys;
                // Key glyphs are measured 1.17 times larger than the text scale. That factor
                // widens each token's advance and changes its vertical offset. For example, at
                // scale 1 a key glyph 30 wide takes up 35.1 units of line width.
                buttonScale = 1.17f * scale;
            }

            // Measuring only happens when some flag is set, so plain left or top drawing avoids
            // the extra pass over the text.
            if (flags != DrawFlags.None)
            {
                // This size already includes the glyph widths for the current input mode, so the
                // alignment shift matches what the loop below draws.
                var size = MeasureText(font, text, scale);

                // The loop below moves forward along a line in direction angle + PiOver2, and
                // angle - PiOver2 is the opposite direction. Centring therefore steps pos back by
                // half the width. For example, text 200 wide starts 100 units behind pos, along
                // the rotated line.
                if ((flags & DrawFlags.HorCentre) != 0)
                {
                    pos += Global.AngleDistToVector2(angle - MathHelper.PiOver2, size.X / 2);
                }
                // Steps back by the full width, so the text ends at pos.
                if ((flags & DrawFlags.HorRight) != 0)
                {
                    pos += Global.AngleDistToVector2(angle - MathHelper.PiOver2, size.X);
                }

                // This offset runs along angle itself, at right angles to the reading direction,
                // by half the measured height (the tallest part, whether text or glyph).
                if ((flags & DrawFlags.VerCentre) != 0)
                {
                    pos += Global.AngleDistToVector2(angle, size.Y / 2);
                }
                if ((flags & DrawFlags.VerBottom) != 0)
                {
                    pos += Global.AngleDistToVector2(angle, size.Y);
                }            
            }

            // Each pass draws the text before the next '{', then the glyph, then cuts off
            // everything up to and including the token. The loop stops when no '{' is left, and
            // the remainder is drawn after it.
            int start;
            do
            {
                // Only '{' is searched for; the token is taken to be exactly three characters
                // long. If a '{' has fewer than two characters after it, the indexing or Substring
                // below throws.
                start = text.IndexOf('{');
                if (start != -1)
                {
                    var chunk = text.Substring(0, start);
                    var chunkSize = font.MeasureString(chunk) * scale;
                    batch.DrawString(font, chunk, pos, color, angle, Vector2.Zero, scale, SpriteEffects.None, 0);
                    // Moves pos forward along the rotated line by the width of the chunk just
                    // drawn, so the glyph starts where the text ended.
                    pos += Global.AngleDistToVector2(angle + MathHelper.PiOver2, chunkSize.X);

                    Vector2 buttonPos = pos;

                    // Only the single character after '{' is drawn; the closing character is never
                    // looked at, only skipped.
                    string button = text[start + 1].ToString();
                    if (button == "o")
                    {
                        button = " ";
                    }
                    
                    var buttonSize = buttonFont.MeasureString(button) * buttonScale;
                    // Centres the glyph vertically in a band 56 units high at the current scale.
                    // For example, at scale 1 with a glyph 40 high the offset is (56 - 40) / 2 =
                    // 8; a glyph taller than 56 gives a negative offset. This offset changes
                    // screen Y only, whatever the angle.
                    buttonPos.Y += (56 * scale.Y - buttonSize.Y) / 2;
                    batch.DrawString(buttonFont, button, buttonPos, buttonColor, angle, Vector2.Zero, scale, SpriteEffects.None, 0);

                    // Moves forward by the glyph's measured width, which uses buttonScale, so that
                    // the text after it does not overlap the glyph.
                    pos += Global.AngleDistToVector2(angle + MathHelper.PiOver2, buttonSize.X);
                    // Drops the text before the token and the three token characters. For example,
                    // "Use {o} to move" becomes " to move" after the "Use " chunk and the glyph
                    // are drawn.
                    text = text.Substring(start + 3);
                    

                }
            } while (start != -1);

            // Draws whatever follows the last token, or the whole text if it had no tokens. An
            // empty remainder draws nothing.
            batch.DrawString(font, text, pos, color, angle, Vector2.Zero, scale, SpriteEffects.None, 0);
            
        }

        /// <summary>
        /// Returns the width and height the text takes up with its glyphs. It uses the same token
        /// scan as DrawText, adding widths along the line and keeping the largest height. For
        /// example, a 100x30 chunk, a 40x45 glyph and a 50x30 tail give 190x45.
        /// </summary>
        public static Vector2 MeasureText(SpriteFont font, string text, Vector2 scale)
        {
            SpriteFont buttonFont;
            Vector2 buttonScale;

            if (!Input.keysused)
            {
                buttonFont = ContentStore.Objects.controller_buttons;
                buttonScale = scale;
            }
            else
            {
                buttonFont = ContentStore.Objects.keys;
                buttonScale = 1.17f * scale;
            }

            // Starts at zero, so empty text measures as the tail font measure alone.
            Vector2 size = Vector2.Zero;

            int start;
            do
            {
                // This has the same three-character token rule as DrawText, so a '{' too close to
                // the end of the text throws here as well.
                start = text.IndexOf('{');
                if (start != -1)
                {
                    var chunk = text.Substring(0, start);
                    var chunkSize = font.MeasureString(chunk) * scale;

                    // Widths add up because chunks and glyphs sit end to end on one line. Height
                    // is the tallest part, not a sum.
                    size.X += chunkSize.X;
                    if (chunkSize.Y > size.Y)
                    {
                        size.Y = chunkSize.Y;
                    }

                    string button = text[start + 1].ToString();
                    if (button == "o")
                    {
                        button = " ";
                    }

                    var buttonSize = buttonFont.MeasureString(button) * buttonScale;

                    // The glyph width includes the 1.17 factor when keys are in use, the same
                    // width DrawText advances by, so measured and drawn widths agree.
                    size.X += buttonSize.X;
                    if (buttonSize.Y > size.Y)
                    {
                        size.Y = buttonSize.Y;
                    }

                    text = text.Substring(start + 3);
                }
            } while (start != -1);

            // Measures the text after the last token the same way, so a string with no tokens is
            // measured just like font.MeasureString times scale.
            var measure = font.MeasureString(text) * scale;

            size.X += measure.X;
            if (measure.Y > size.Y)
            {
                size.Y = measure.Y;
            }

            // This size is only valid for the input mode read at the start of the call; if the
            // mode changes before drawing, glyph widths change with it.
            return size;
        }

        /// <summary>
        /// Splits text on '\n', then wraps each line at spaces so that its measured width (with
        /// glyphs, at uniform scale size) is no more than space. Overflow is inserted as a new line
        /// right after the current one and is wrapped in turn on a later pass of the same loop. A
        /// line with no space to break at that is still wider than space gets -1 from LastIndexOf,
        /// and the following Substring call throws, so every single word must fit.
        /// </summary>
        public static List<string> LineBreak(SpriteFont font, string text, float size, float space)
        {
            // Existing line breaks are always kept; wrapping only adds new breaks within each of
            // these lines.
            string[] lines = text.Split('\n');
            var final = new List<string>(lines);

            // final.Count is read again on every pass, so lines inserted below are visited as
            // well.
            for (int i = 0; i < final.Count; i++)
            {
                int last = final[i].Length;
                Vector2 width;
                // Cuts the measured prefix back to its last space until it fits. Each step only
                // looks at the prefix that is already shorter, so it moves back one word at a
                // time. Tokens contain no spaces, so a break never falls inside a "{x}".
                do
                {
                    string substring = final[i].Substring(0, last);

                    width = MeasureText(font, substring, new Vector2(size));
                    if (width.X > space)
                    {
                        // On an overflowing pass this index shortens the prefix for the next
                        // measurement; once the prefix fits, it becomes the break point.
                        last = substring.LastIndexOf(' ');
                    }
                } while (width.X > space);

                // If last is still the full length, the line fitted as it was and is left alone.
                if (last != final[i].Length)
                {
                    // The space at the break is dropped: the new line starts after it and the
                    // current line ends before it. For example, "aa bb cc" that fits only "aa bb"
                    // becomes "aa bb" followed by "cc".
                    final.Insert(i + 1, final[i].Substring(last + 1));
                    final[i] = final[i].Substring(0, last);
                }
            }

            return final;
        }

        /// <summary>
        /// Joins the lines with '\n' between them and no newline after the last. This reverses the
        /// first split in LineBreak, so wrapped lines can go back into one string. An empty list
        /// gives an empty string.
        /// </summary>
        public static string JoinLines(List<string> lines)
        {
            var stringBuilder = new StringBuilder();

            for (int i = 0; i < lines.Count; i++)
			{
                stringBuilder.Append(lines[i]);
                // The separator is only added before a following line, which is what stops a
                // trailing newline appearing.
                if (i < lines.Count - 1)
                {
                    stringBuilder.Append("\n");
                }
			}

            // The joined string still holds any "{x}" tokens unchanged, so it can be passed
            // straight to DrawText or MeasureText.
            return stringBuilder.ToString();
        }
    }
}

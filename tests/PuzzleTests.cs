/*
 * Plays the test level from a new game: each test runs its body on the game's thread through
 * Play.Run, starts with NewGame, places the player with Put, drives keys and the mouse, and checks
 * object state, often by reflection into private members. Some tests build a switch or platform
 * from a byte stream written in the order its reader consumes. Each test finishes with End, which
 * cancels gates and swaps in a title scene, so the next test does not inherit gates or a running
 * GameScene.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Gateways;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Gateways.Tests
{
    /// <summary>Doors, switches, lasers, the mirror, platforms, lights, the torch and the ending
    /// of the test level, played from a new game with the keyboard and the mouse.</summary>
    public class PuzzleTests
    {
        /// <summary>
        /// Unlike Play.NewGame, this does not read through story bubbles: it marks every thought
        /// and every tutorial below each enum's Count as shown, so none pauses play, then opens a
        /// GameScene and runs two frames.
        /// </summary>
        static void NewGame()
        {
            // Play.ChooseDevice only goes through the title and presses Enter while no storage
            // device is chosen, so after the first test this does nothing.
            Play.ChooseDevice();
            Input.SetPlayer(PlayerIndex.One);
            GameProgress.DeleteSave(GameProgress.SaveId);
            // Story bubbles and tutorial boxes are other issues' work: seen, so none stops play.
            for (int i = 0; i < (int)GameProgress.Thought.Count; i++)
                GameProgress.SaveGame.ThoughtShown((GameProgress.Thought)i);
            for (int i = 0; i < (int)GameProgress.Tutorial.Count; i++)
                GameProgress.SaveGame.TutorialShown((GameProgress.Tutorial)i);
            Play.Scene = new GameScene();
            Play.Frame(2);
        }

        /// <summary>Stands the player's feet at the tile point and lets the objects there wake.</summary>
        static void Put(float x, float y)
        {
            // Play.Put already runs five frames and dismisses bubbles; the 25 frames after it let
            // the objects around the new spot wake and settle.
            Play.Put(x, y);
            Play.Frame(25);
        }

        /// <summary>
        /// Both helpers read an object by level id and ask whether it is active at the current game
        /// time; an id of another type throws InvalidCastException.
        /// </summary>
        static bool On(int id) { return ((Activator)Objects.GetId(id)).IsActive(Global.gametime); }
        static bool Open(int id) { return ((Door)Objects.GetId(id)).IsActive(Global.gametime); }
        /// <summary>
        /// Positions are fixed point with 65536 per tile, so a raw x of 400 * 65536 reads as 400.
        /// </summary>
        static float X { get { return Objects.player.Pos.x / 65536f; } }

        static void End()
        {
            GateSelector.CancelAllGates(true);
            Play.Scene = new Title(false);
            Play.Frame();
        }

        [Fact]
        public void BlockSwitchesSolveTheLightPuzzleAndOpenItsDoor()
        {
            Play.Run(() =>
            {
                NewGame();
                // Walking left from 400.5 must end at exactly 398, where the blocks stop the
                // player.
                Put(400.5f, 533);
                Play.Press(60, Keys.A);
                Assert.Equal(398f, X);
                Put(402, 533);
                Play.Press(30, Keys.D);
                // The player must end at 402.875 tiles, since 402.875 + 1.125 = 404.
                Assert.Equal(404f, X + 1.125f);
                Put(420, 533);
                Play.Press(30, Keys.D);
                foreach (int light in new[] { 42, 43, 257, 258 })
                    Assert.Equal(Light.ActiveType.On, ((StripLight)Objects.GetId(light)).LightActive);
                Play.Frame(60);
                // Sixty frames after all four lights come on, switches 264 to 267 must be on and
                // door 263 open.
                Assert.True(On(264) && On(265) && On(266) && On(267) && Open(263));
                Put(400.5f, 533);
                Play.Press(60, Keys.A);
                // The same walk left that ended at 398 now carries the player past 396.
                Assert.True(X < 396);
                End();
            });
        }

        [Fact]
        public void SwitchKindsAndDoorSetsFollowGameTime()
        {
            Play.Run(() =>
            {
                NewGame();
                Put(410, 533);
                int t = Global.gametime;
                // Kind 0 is a normal switch, kind 1 a one-off and kind 2 timed, with 10 as the
                // timed switch's parameter.
                BlockSwitch normal = Switch(0, 0), oneoff = Switch(1, 0), timed = Switch(2, 10);
                foreach (BlockSwitch s in new[] { normal, oneoff, timed })
                    s.ActivateAt(t);
                // A normal switch is active only on its activation tick; a one-off stays active
                // long after but not before, and its id 1999 lands in the save's OnSwitches; a
                // timed switch with 10 covers ticks t to t + 9.
                Assert.True(normal.IsActive(t) && !normal.IsActive(t + 1));
                Assert.True(oneoff.IsActive(t + 1000) && !oneoff.IsActive(t - 1));
                Assert.Contains(1999, GameProgress.SaveGame.OnSwitches);
                Assert.True(timed.IsActive(t + 9) && !timed.IsActive(t + 10));
                // Door 263 needs all of light switches 264 to 267 in its one set.
                Door door = (Door)Objects.GetId(263);
                foreach (int id in new[] { 264, 265, 266 })
                    ((Activator)Objects.GetId(id)).ActivateAt(t + 5);
                // Three of the four switches at t + 5 leave the door shut.
                Assert.False(door.IsActive(t + 5));
                ((Activator)Objects.GetId(267)).ActivateAt(t + 5);
                // With all four switches on at t + 5 the door opens on that tick only, since these
                // switches are active on just one tick.
                Assert.True(door.IsActive(t + 5) && !door.IsActive(t + 6));
                // A platform on the inverse of a switch moves while the switch is off and stops
                // while it is on.
                BlockSwitch input = Switch(0, 0);
                Platform platform = InvertedPlatform(input);
                Platform.ResetPlatforms();
                // With the switch off, the platform moves between t and t + 40.
                Assert.NotEqual(platform.PosAtTime(t), platform.PosAtTime(t + 40));
                input.ActivateAt(t + 20);
                // Once the switch is on at t + 20 the platform holds still, so its positions at t
                // + 19 and t + 20 match.
                Assert.Equal(platform.PosAtTime(t + 19), platform.PosAtTime(t + 20));
                // The one-way door 1611 stops aim from its left but its blue side lets it through.
                Put(742, 533);
                Vector hit; Direction side;
                Assert.Same(Objects.GetId(1611), Objects.LineOfSight(new Vector(741 * 65536, 530 * 65536), MathHelper.PiOver2, Global.gametime, out hit, out side));
                Assert.NotSame(Objects.GetId(1611), Objects.LineOfSight(new Vector(750 * 65536, 530 * 65536), -MathHelper.PiOver2, Global.gametime, out hit, out side));
                // The ray cast left from x 750 passes the door and ends left of x 745.
                Assert.True(hit.x < 745 * 65536);
                End();
            });
        }

        /// <summary>
        /// Writes seven ints for the BlockSwitch reader: id 1999, x 410 and y 531 in fixed point,
        /// then 1, 65536, the kind and its parameter.
        /// </summary>
        static BlockSwitch Switch(int kind, int param)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            foreach (int v in new[] { 1999, 410 * 65536, 531 * 65536, 1, 65536, kind, param })
                w.Write(v);
            data.Position = 0;
            return new BlockSwitch(new BinaryReader(data));
        }

        /// <summary>
        /// Writes id 1998 at (450, 520) and the fields the Platform reader consumes, then links the
        /// platform to the given switch after construction.
        /// </summary>
        static Platform InvertedPlatform(Activator input)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            foreach (int v in new[] { 1998, 450 * 65536, 520 * 65536, 1, 65536, 0 })
                w.Write(v);
            w.Write(true);
            foreach (int v in new[] { 2, 0x80000, 0x20000, 0x1000, 0 })
                w.Write(v);
            data.Position = 0;
            Platform platform = new Platform(new BinaryReader(data));
            platform.Activator = input;
            return platform;
        }

        [Fact]
        public void TorchAimedWithTheMouseLightsTheDarkAndItsSwitch()
        {
            Play.Run(() =>
            {
                NewGame();
                // The torch power-up is granted directly, and E is pressed to bring the torch out
                // before the mouse aims it up and to the right.
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.Torch);
                Put(660, 533);
                Play.Press(Keys.E);
                Mouse.SetPosition(900, 100);
                Play.Frame(30);
                Torch torch = (Torch)Play.Field(Objects.player, "torch");
                Assert.InRange(torch.Angle.Value, 0.3f, 1.2f);
                Assert.Contains(torch, Objects.lights);
                Vector4[] strips = (Vector4[])typeof(Effect_Lighting).GetField("stripsinfo", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // The lighting effect's strip data must hold a strip whose X is the torch's angle.
                Assert.Contains(strips, s => s.X == torch.Angle.Value);
                Assert.True(On(268));
                // An echo lights as far as the scale it was recorded at.
                typeof(Torch).GetMethod("SetLight", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(torch, new object[] { Objects.player.Mapping, torch.Centre, 0f, 2 * Vector.One });
                // stripnext points past the last strip written, so index stripnext - 1 is the
                // strip the echo at scale 2 just set, whose W must be 60.
                Assert.Equal(60f, strips[(int)typeof(Effect_Lighting).GetField("stripnext", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) - 1].W);
                Play.Frame(60);
                Assert.True(Open(1602));
                // The mouse goes back to a central point so it does not aim the next test's tools.
                Mouse.SetPosition(640, 360);
                End();
            });
        }

        /// <summary>Holds the mirror out with Q, aimed by the mouse while Q is held, and lets it
        /// snap to its step when Q is let go.</summary>
        static Mirror HoldMirror()
        {
            // One press brings the mirror out; holding Q for 40 frames with the mouse right of the
            // player and just below mid-screen aims it, and the five frames after release let it
            // snap to its step.
            Play.Press(Keys.Q);
            Mouse.SetPosition(Global.screenWidth - 100, Global.screenHeight / 2 + 64);
            Play.Press(40, Keys.Q);
            Play.Frame(5);
            return (Mirror)Play.Field(Objects.player, "mirror");
        }

        [Fact]
        public void MirrorHeldUnderTheBeamReflectsItIntoItsSwitch()
        {
            Play.Run(() =>
            {
                NewGame();
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.Mirror);
                // Facing right with the centre at 724.4, the mirror sits at (725, 531.5) in the beam.
                Put(724.4f, 533);
                Assert.False(On(1610));
                Mirror mirror = HoldMirror();
                Assert.Same(Objects.GetId(1609), mirror.HitBy);
                Assert.Contains(mirror, Objects.renderlist);
                Assert.True(On(1610));
                Play.Frame(60);
                Assert.True(Open(1611));
                // An echo recorded at twice the scale is hit past the live mirror's half-length.
                object echo = ((Array)Play.Field(mirror, "info")).GetValue(0);
                echo.GetType().GetField("scale").SetValue(echo, 2 * Vector.One);
                float along = (float)echo.GetType().GetField("angle").GetValue(echo), across = along + MathHelper.PiOver2;
                // The ray starts 36864 units, 0.5625 tiles, along the mirror from its centre and
                // one tile to one side, then runs two tiles across it, ending one tile past the
                // other side.
                Vector p0 = (Vector)echo.GetType().GetMethod("Centre").Invoke(echo, null) + Global.AngleDistToVector(along, 36864) - Global.AngleDistToVector(across, 65536);
                object[] ray = { echo, p0, p0 + Global.AngleDistToVector(across, 131072), across, 0f, 0f };
                Assert.True((bool)typeof(Mirror).GetMethod("Intersect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mirror, ray));
                // A beam of bow ties, short segments whose end caps cross, fills its buffers.
                Type beams = typeof(Laser).GetNestedType("Beams", BindingFlags.NonPublic);
                object beam = System.Activator.CreateInstance(beams, true);
                Vector a = new Vector(725 * 65536, 520 * 65536);
                // CreateVertices is called with a 4096-unit vertical segment until it returns
                // false or 70 calls pass; by then 63 primitives must have been written.
                for (int i = 0; i < 70 && (bool)beams.GetMethod("CreateVertices").Invoke(beam, new object[] { a, a + new Vector(0, -4096), Vector.One, 0f, 0.8f, -0.8f }); i++) ;
                Assert.Equal(63, (int)Play.Field(beam, "numprims"));
                Mouse.SetPosition(640, 360);
                End();
            });
        }

        [Fact]
        public void MirrorReflectsTheBeamFromAGatewayIntoItsSwitch()
        {
            Play.Run(() =>
            {
                NewGame();
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.Mirror);
                // The beam goes down into a floor gate under the laser and comes out of a ceiling
                // gate at x 733, down onto the mirror held there.
                Gateway.list[0].SetGate(new Gate(723, 533, Direction.Right, 4), 0);
                Gateway.list[0].SetGate(new Gate(735, 500, Direction.Left, 4), 1);
                Put(732.4f, 533);
                Assert.False(On(1610));
                Mirror mirror = HoldMirror();
                Assert.Same(Objects.GetId(1609), mirror.HitBy);
                Assert.True(On(1610));
                Mouse.SetPosition(640, 360);
                End();
            });
        }

        [Fact]
        public void AJumpFromTheFloorLandsOnThePlatformWhichCarriesThePlayer()
        {
            Play.Run(() =>
            {
                NewGame();
                GameObject platform = Objects.GetId(1624);
                // Just right of the platform's right turn; it comes back to within a tile.
                Put(460, 533);
                // Waits up to 1000 frames for the platform's right edge to reach x 457, near the
                // player.
                for (int i = 0; i < 1000 && platform.Pos.x + platform.Size.x < 457 * 65536; i++)
                    Play.Frame();
                // A held jump rises about 5.3 tiles, over the platform's top 5 tiles up.
                Play.Press(30, Keys.Space, Keys.A);
                Play.Frame(30);
                // The player's feet must sit exactly on the platform's top.
                Assert.Equal(platform.Pos.y, Objects.player.Pos.y + Objects.player.Size.y);
                int p0 = platform.Pos.x, x0 = Objects.player.Pos.x;
                Play.Frame(40);
                Assert.NotEqual(p0, platform.Pos.x);
                // Over 40 frames the player must move with the platform, to within 0x2000 units,
                // an eighth of a tile.
                Assert.InRange(Objects.player.Pos.x - x0 - (platform.Pos.x - p0), -0x2000, 0x2000);
                Assert.Equal(platform.Pos.y, Objects.player.Pos.y + Objects.player.Size.y);
                End();
            });
        }

        [Fact]
        public void AmbientObjectsAndLightsRunWithoutFault()
        {
            Play.Run(() =>
            {
                NewGame();
                Monitor monitor = (Monitor)Objects.GetId(1628);
                bool lit = false, dark = false;
                for (int i = 0; i < 300; i++)
                {
                    Play.Frame();
                    // Frame is read through reflection; in 300 frames the monitor must show both
                    // frame 0 and frame 1.
                    int frame = (int)typeof(Light).GetProperty("Frame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor);
                    lit |= frame == 1; dark |= frame == 0;
                }
                Assert.True(lit && dark);
                // The slowest puff over the longest distance, 1.5 times a set's speed of at least
                // 100, lasts 500 ticks, within its set's cycle.
                foreach (Particles steam in (Array)typeof(Vent).GetField("steam", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                    Assert.True(steam.MaxTime >= 499);
                // The player walks right at each spot, on row 319 past x 1000 and on row 533
                // before it; the test fails only if Play.Frame throws on a fatal game error.
                foreach (float x in new[] { 580f, 640f, 672f, 1060f })
                {
                    Put(x, x > 1000 ? 319 : 533);
                    Play.Press(60, Keys.D);
                }
                End();
            });
        }

        [Fact]
        public void PastTheEndLineTheCreditsRollAndEnterGoesToTheMenu()
        {
            Play.Run(() =>
            {
                NewGame();
                Put(1068, 319);
                // At 1068 the level is not yet complete; sixty frames of walking right must cross
                // the end line.
                Assert.False(Objects.player.Complete);
                Play.Press(60, Keys.D);
                Assert.True(Objects.player.Complete);
                float x = X;
                Play.Frame(100);
                // After completion the player keeps moving right without input.
                Assert.True(X > x);
                Play.Frame(200);
                Assert.NotNull(Play.Field(Play.Scene, "credits"));
                // Enter is pressed until the scene is no longer a GameScene, up to 20000 times;
                // the scene that follows must have its main menu set.
                for (int i = 0; i < 20000 && Play.Scene is GameScene; i++)
                    Play.Press(Keys.Enter);
                Assert.NotNull(Play.Field(Play.Scene, "mainmenu"));
                End();
            });
        }
    }
}

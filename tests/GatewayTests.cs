/*
 * Plays levels and calls the gateway code directly to check each gun, time travel, the barrier,
 * perma-gates and help points. Most tests start a new game, place the player with Play.Put, walk
 * by holding keys until a condition holds, and aim with Fire, which clicks at a map point given in
 * tile units through Tile. Tests that need the level's right part wrap their body in FullGame,
 * which turns trial mode off and always puts it back with a new title. The rest end by setting a
 * title scene themselves.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace Gateways.Tests
{
    /// <summary>The gateway guns, time travel, the barrier, perma-gates and help points.</summary>
    public class GatewayTests
    {
        /// <summary>
        /// Used only by the time-gun test, to log its timings.
        /// </summary>
        readonly ITestOutputHelper output;
        public GatewayTests(ITestOutputHelper output) { this.output = output; }

        static Player P { get { return Objects.player; } }

        /// <summary>Points the mouse at a map point (moving it first, which starts mouse aiming) and
        /// clicks a button there (1 left, 3 right).</summary>
        static void Fire(Vector target, int button)
        {
            // Each step takes its own frame, so the game sees the move, the press and the release
            // as separate states.
            Vector2 at = P.Mapping.MapToScreen(target, false);
            Play.Mouse(at + new Vector2(3, 0), "");
            Play.Frame();
            Play.Mouse(at, "mousedown " + button);
            Play.Frame();
            Play.Mouse(at, "mouseup " + button);
            Play.Frame();
        }

        /// <summary>
        /// Map positions are fixed point with 65536 units a tile; Tile(533.5) on y gives 34963456,
        /// the middle of row 533, and P.Pos.MainY reads the row back.
        /// </summary>
        static Vector Tile(float x, float y) { return new Vector(x * 65536, y * 65536); }

        /// <summary>Trial mode off for the body (the level's right part), back on after it.</summary>
        static void FullGame(Action body)
        {
            // The finally block restores trial mode and a title even when an assertion throws, so
            // later tests start from the trial.
            try { Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode = false; body(); }
            finally { Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode = true; Play.Scene = new Title(false); }
        }

        [Fact]
        public void GatewayGunFiresTwoGatesThePlayerFallsThroughAndCCancels()
        {
            Play.Run(() =>
            {
                Play.NewGame();
                Play.Put(605, 533);
                // Walks right until the gateway gun is picked up.
                Play.Hold(Keys.D, () => GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway));
                Play.Frame(2);
                int x = P.Centre.MainX;
                // Button 1 places gate 0 on the floor row 5 tiles to the left; button 3 places
                // gate 1 12 tiles left and 34 rows up.
                Fire(Tile(x - 5, 533.5f), 1);
                Fire(Tile(x - 12, 499.5f), 3);
                Assert.True(Gateway.list[0].Valid);
                Assert.Equal(Direction.Right, Gateway.list[0].gates[0].Dirn);
                Assert.Equal(Direction.Left, Gateway.list[0].gates[1].Dirn);
                // Walking left into gate 0 brings the player out of gate 1 high above, at a row
                // below 510. The assertion repeats the condition, so a hold that ends short fails.
                Play.Hold(Keys.A, () => P.Pos.MainY < 510, 80);
                Assert.True(P.Pos.MainY < 510);
                Play.Press(Keys.C);
                Assert.False(Gateway.list[0].GatePlaced);
                Play.Scene = new Title(false);
            });
        }

        [Fact]
        public void PassingTheBarrierClosesTheGates()
        {
            Play.Run(() =>
            {
                Play.NewGame();
                // The gun is given directly, without walking to it.
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.NormalGateway);
                Play.Put(641, 533);
                // Only gate 0 is placed, so GatePlaced holds while Valid need not.
                Fire(Tile(636, 533.5f), 1);
                Assert.True(Gateway.list[0].GatePlaced);
                Play.Hold(Keys.D, () => P.Pos.MainX > 646, 60);
                Assert.True(P.Pos.MainX > 646);
                Assert.False(Gateway.list[0].GatePlaced);
                Play.Scene = new Title(false);
            });
        }

        [Fact]
        public void PermaGatePairOpensWhenSteppedOnLeadsUpAndClosesFromAFewTilesAway()
        {
            Play.Run(() => FullGame(() =>
            {
                Play.NewGame();
                Play.Put(792, 533);
                // Slot 4 of the list holds the perma-gate pair, shut until it is stepped on.
                Assert.False(Gateway.list[4].GatePlaced);
                Play.Hold(Keys.D, () => Gateway.list[4].Valid, 40);
                Assert.Contains(1618, GameProgress.SaveGame.ActivePermaGates);
                Play.Hold(Keys.D, () => P.Pos.MainY < 330, 40);
                Assert.True(P.Pos.MainY < 330);
                Assert.True(Gateway.list[4].Valid);
                // Moving the player far away shuts the pair again.
                Play.Put(1039, 319);
                Assert.False(Gateway.list[4].GatePlaced);
            }));
        }

        [Fact]
        public void TimeGunLeadsBackInTimeWhereTheEchoReplaysAndTouchingItIsAParadox()
        {
            Play.Run(() => FullGame(() =>
            {
                Play.NewGame();
                Play.Put(761, 533);
                Play.Hold(Keys.D, () => GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Time), 40);
                // Key 3 picks the time gun, the third of the guns.
                Play.Press(Keys.D3);
                Assert.Equal((int)GateSelector.Type.TimeTravel, GateSelector.Selected);
                Play.Frame(6);
                Vector start = P.Pos;
                // The extra half tile aims at the middle of the player's own column, putting the
                // gate at its feet.
                Fire(Tile(P.Centre.MainX + 0.5f, 533.5f), 1);
                Gateway time = Gateway.list[2];
                Assert.NotNull(time.gates[0]);
                Assert.True(Global.timetravel);
                int t0 = time.gates[0].Time.Value;
                Play.Frame(40);
                // Walks 5 tiles left of the first gate before opening the second one there.
                Play.Hold(Keys.A, () => P.Pos.MainX < start.MainX - 5, 40);
                Play.Frame(8);
                Fire(Tile(P.Centre.MainX + 0.5f, 533.5f), 3);
                int t1 = time.gates[1].Time.Value;
                for (int i = 0; i < 30 && P.TimeLoops == 0; i++)
                    Play.Frame();
                output.WriteLine($"t0 {t0} t1 {t1} now {Global.gametime} loops {P.TimeLoops} pos {P.Pos.MainX},{P.Pos.MainY} start {start.MainX}");
                Assert.Equal(1, P.TimeLoops);
                // Game time below gate 1's stamp shows the trip went back in time.
                Assert.True(Global.gametime < t1);
                // Walking left meets the echo replaying the earlier walk, which starts the
                // paradox.
                Play.Hold(Keys.A, () => Effect_Paradox.Active, 30);
                Assert.True(Effect_Paradox.Active);
                // The paradox closes the time gates, and time travel is off two frames later.
                for (int i = 0; i < 90 && time.GatePlaced; i++)
                    Play.Frame();
                Assert.False(time.GatePlaced);
                Play.Frame(2);
                Assert.False(Global.timetravel);
            }));
        }

        [Fact]
        public void HelpPointSellsItsVerdictThenItsSolutionAndPlaysIt()
        {
            Play.Run(() =>
            {
                Play.NewGame();
                GameProgress.SaveGame.OrbCount = 45;
                Play.Put(751, 533);
                // In trial mode the presses sell nothing, so all 45 orbs are kept.
                Play.Press(Keys.S);
                Play.Press(Keys.S);
                Assert.True(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode);
                Assert.Equal(45, GameProgress.SaveGame.OrbCount);
            });
            Play.Run(() => FullGame(() =>
            {
                Play.NewGame();
                HelpPoint point = (HelpPoint)Objects.GetId(360);
                GameProgress.SaveGame.OrbCount = 45;
                Play.Put(759, 533);
                Play.Press(Keys.S);
                Microsoft.Xna.Framework.Audio.Cue[] before = SoundTests.Cues;
                // The second press buys the verdict for 5 orbs, leaving 40; without the time gun
                // the state is CantComplete.
                Play.Press(Keys.S);
                Assert.Equal(40, GameProgress.SaveGame.OrbCount);
                Assert.True(SoundTests.Started(before, "Help_Point_Confirm"));
                Assert.Equal("CantComplete", Play.Field(point, "state").ToString());
                // Giving the gun and running one frame turns the state to CanComplete.
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.TimeGateway);
                Play.Frame();
                Assert.Equal("CanComplete", Play.Field(point, "state").ToString());
                Play.Press(Keys.S);
                // These two presses leave the orbs at 40.
                Play.Press(Keys.S);
                Assert.Equal(40, GameProgress.SaveGame.OrbCount);
                Enemy brain = (Enemy)Objects.GetId(1616);
                // Enemy 1616 takes three hits, with game time stepped 20 between them and 60
                // after, before the solution is bought.
                for (int i = 0; i < 3; i++) { brain.LoseLife(); Global.gametime += 20; }
                Global.gametime += 60;
                Play.Press(Keys.S);
                before = SoundTests.Cues;
                // The solution costs the remaining 40 orbs.
                Play.Press(Keys.S);
                Assert.Equal(0, GameProgress.SaveGame.OrbCount);
                Assert.True(SoundTests.Started(before, "Help_Point_Confirm"));
                Assert.Equal("BoughtSolution", Play.Field(point, "state").ToString());
                // One more press starts the solution as input playback, which waits while paused
                // and then runs to its end.
                Play.Press(Keys.S);
                Assert.True(InputRecord.Playback);
                for (int i = 0; i < 60 && InputRecord.Paused; i++)
                    Play.Frame();
                int x = P.Pos.x;
                for (int i = 0; i < 200 && InputRecord.Playback; i++)
                    Play.Frame();
                Play.Frame();
                Assert.False(InputRecord.Playback);
                // The playback moved the player more than 4 tiles to the right (0x40000), and
                // recordingid is back at -1 afterwards.
                Assert.True(P.Pos.x > x + 0x40000);
                Assert.Equal(-1, (int)Play.Field(P, "recordingid"));
            }));
        }

        [Fact]
        public void GatesStandOnlyOnConcreteWithRoomAndPassingScalesAndTurns()
        {
            Play.Run(() =>
            {
                // Gate(x, y, facing, length) with the same length 4 is accepted at two spots and
                // refused at two others.
                Assert.Equal(Map.ValidGatePosFlags.Valid, Global.Map.ValidGatePosition(new Gate(600, 533, Direction.Right, 4)));
                Assert.Equal(Map.ValidGatePosFlags.Valid, Global.Map.ValidGatePosition(new Gate(610, 500, Direction.Left, 4)));
                Assert.NotEqual(Map.ValidGatePosFlags.Valid, Global.Map.ValidGatePosition(new Gate(630, 500, Direction.Left, 4)));
                Assert.NotEqual(Map.ValidGatePosFlags.Valid, Global.Map.ValidGatePosition(new Gate(794, 533, Direction.Right, 4)));
                Gateway gw = new Gateway(Effect_Gateway.Color.White);
                gw.gates[0] = new Gate(600, 533, Direction.Right, 6);
                gw.gates[1] = new Gate(610, 500, Direction.Left, 3);
                // ScaleDiff gives the other gate's length over this one's in fixed point: 3 *
                // 65536 / 6 = 0x8000 going in at gate 0, and 6 * 65536 / 3 = 0x20000 going in at
                // gate 1.
                Assert.Equal(0x8000, gw.ScaleDiff(0));
                Assert.Equal(0x20000, gw.ScaleDiff(1));
                // A gate facing right paired with one facing left gives no turn; pairing it with
                // one facing up gives one.
                Assert.Equal(0, gw.NumTurns(0));
                gw.gates[1] = new Gate(380, 510, Direction.Up, 4);
                Assert.Equal(1, gw.NumTurns(0));
            });
        }

        [Fact]
        public void TimeGatesExpireAtTheTimeBarsLimit()
        {
            Play.Run(() =>
            {
                // Run without a new game: gates are set by hand and the checker is called
                // directly.
                Gateway time = Gateway.list[(int)GateSelector.Type.TimeTravel];
                int limit = GameProgress.SaveGame.TimeSlipLength;
                time.gates[0] = new Gate(600, 533, Direction.Right, 4) { Time = 100 };
                GatewayChecker.GatewayPlaced(GateSelector.Type.TimeTravel, 0);
                Assert.True(Global.timetravel);
                // A time gate lasts TimeSlipLength ticks: stamped at 100, it stands one tick
                // before 100 + limit and is gone at 100 + limit.
                Global.gametime = 99 + limit;
                GatewayChecker.Update();
                Assert.NotNull(time.gates[0]);
                Global.gametime = 100 + limit;
                GatewayChecker.Update();
                Assert.Null(time.gates[0]);
                Assert.False(Global.timetravel);
                time.gates[0] = new Gate(600, 533, Direction.Right, 4) { Time = 100 };
                time.gates[1] = new Gate(610, 500, Direction.Left, 4) { Time = 150 };
                GatewayChecker.GatewayPlaced(GateSelector.Type.TimeTravel, 0);
                Global.gametime = 160;
                // Gates stamped 100 and 150 at game time 160 give 160 + (100 - 150) = 110 on the
                // other side, and TimeDiff(1) = 100 - 150 = -50.
                Assert.Equal(110, Gateway.GetOtherTime());
                Assert.Equal(-50, time.TimeDiff(1));
                Global.gametime = 200;
                GatewayChecker.Update();
                Assert.False(time.Valid);
                Assert.False(Global.timetravel);
            });
        }
        [Fact]
        public void NumberKeysAndTheWheelChooseAGun()
        {
            Play.Run(() =>
            {
                Play.NewGame();
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.RotateGateway);
                // Number keys pick a gun directly: 1 Normal, 2 Scaling, 3 TimeTravel, 4 Rotating.
                Play.Press(Keys.D4);
                Assert.Equal((int)GateSelector.Type.Rotating, GateSelector.Selected);
                Play.Press(Keys.D2);
                Assert.Equal((int)GateSelector.Type.Scaling, GateSelector.Selected);
                // The wheel steps through the guns: -1 moves from Scaling to TimeTravel, each +1
                // moves back one, and +1 on Normal wraps round to Rotating.
                Play.Wheel(-1);
                Assert.Equal((int)GateSelector.Type.TimeTravel, GateSelector.Selected);
                Play.Wheel(1);
                Play.Wheel(1);
                Assert.Equal((int)GateSelector.Type.Normal, GateSelector.Selected);
                Play.Wheel(1);
                Assert.Equal((int)GateSelector.Type.Rotating, GateSelector.Selected);
                Play.Press(Keys.D1);
                Assert.Equal((int)GateSelector.Type.Normal, GateSelector.Selected);
                Play.Scene = new Title(false);
            });
        }

        [Fact]
        public void ScalingGunHalvesThePlayerForThePocketAndDoublesItBack()
        {
            Play.Run(() =>
            {
                Play.NewGame();
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.ScalingGateway);
                Play.Put(381, 533);
                // The condition never holds, so A is held for all 10 frames; at full size the
                // player stays at or right of column 380.
                Play.Hold(Keys.A, () => false, 10);
                Assert.True(P.Pos.x >= 380 << 16);
                Play.Put(388, 533);
                Play.Press(Keys.D2);
                // Gate 0 goes on the wall at row 521 and gate 1 at the player's feet; the gun
                // makes them 3 and 6 long.
                Fire(Tile(386, 521), 1);
                Fire(Tile(P.Centre.MainX + 0.5f, 533.5f), 3);
                Gateway scaling = Gateway.list[(int)GateSelector.Type.Scaling];
                Assert.Equal(3, scaling.gates[0].Length);
                Assert.Equal(6, scaling.gates[1].Length);
                // Falling into gate 1 (6) and out of gate 0 (3) scales by 3/6, to 0x8000.
                for (int i = 0; i < 30 && P.Scale != 0x8000; i++) Play.Frame();
                Assert.Equal(0x8000, P.Scale);
                int orbs = GameProgress.SaveGame.OrbCount;
                Play.Hold(Keys.A, () => GameProgress.SaveGame.OrbCount > orbs, 150);
                // At half size the player walks left past column 378 to the orb.
                Assert.True(P.Pos.x < 378 << 16);
                Play.Hold(Keys.D, () => P.Pos.x > 381 << 16, 60);
                // The ends swap: gate 1 goes up on the wall and gate 0 at the feet, so the player
                // comes out of the upper gate back at full size, above row 510.
                Fire(Tile(383, 521), 3);
                Fire(Tile(P.Centre.MainX + 0.5f, 533.5f), 1);
                for (int i = 0; i < 30 && P.Scale != 0x10000; i++) Play.Frame();
                Assert.Equal(0x10000, P.Scale);
                Assert.True(P.Pos.y < 510 << 16);
                Play.Scene = new Title(false);
            });
        }

        [Fact]
        public void RotatingGunTurnsGravityToTheExitGatesSideAndCTurnsItBack()
        {
            Play.Run(() =>
            {
                Play.NewGame();
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.RotateGateway);
                Play.Put(385, 533);
                Play.Press(Keys.D4);
                // Gate 1 goes on the left wall at row 524, and gate 0 at the player's feet.
                Fire(Tile(382, 524), 3);
                Fire(Tile(P.Centre.MainX + 0.5f, 533.5f), 1);
                for (int i = 0; i < 30 && P.Up == Direction.Up; i++)
                    Play.Frame();
                // Out of the left wall's gate, which faces right, the player falls to the right.
                Assert.Equal(Direction.Left, P.Up);
                Vector exit = P.Pos;
                Play.Frame(4);
                Assert.Equal(exit.y, P.Pos.y);
                // With the row fixed, over a tile of movement in 4 frames shows the player falling
                // sideways.
                Assert.True(P.Pos.x > exit.x + 0x10000);
                // Upright again, the player keeps its way through the world.
                int x = P.Centre.x;
                Play.Press(Keys.C);
                Play.Frame(4);
                Assert.Equal(Direction.Up, P.Up);
                // More than 1.5 tiles (0x18000) in 4 frames after C shows the speed is kept.
                Assert.True(P.Centre.x > x + 0x18000);
                Play.Scene = new Title(false);
            });
        }

        [Fact]
        public void MultigunKeepsTheGatesOfEveryGunOpen()
        {
            Play.Run(() => FullGame(() =>
            {
                Play.NewGame();
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.RotateGateway);
                Play.Put(1042, 319);
                Fire(Tile(1036, 319.5f), 1);
                Play.Press(Keys.D2);
                // Without the multigun, picking another gun shuts the normal gun's gates.
                Assert.False(Gateway.list[0].GatePlaced);
                Play.Press(Keys.D1);
                // Walks right until the multigun is picked up.
                Play.Hold(Keys.D, () => GameProgress.SaveGame.MultiGun, 40);
                Fire(Tile(1036, 319.5f), 1);
                Play.Press(Keys.D2);
                Fire(Tile(1060, 319.5f), 1);
                Play.Press(Keys.D4);
                Fire(Tile(1070, 289.5f), 1);
                // Slots 0, 1 and 3 are the normal, scaling and rotating guns.
                Assert.True(Gateway.list[0].GatePlaced && Gateway.list[1].GatePlaced && Gateway.list[3].GatePlaced);
            }));
        }

        [Fact]
        public void ExtraTimeAndEchoPickupsRaiseTheTimeGunsLimits()
        {
            Play.Run(() => FullGame(() =>
            {
                Play.NewGame();
                int slip = GameProgress.SaveGame.TimeSlipLength, echoes = GameProgress.SaveGame.PastEchoes;
                Play.Put(389, 533);
                Play.Hold(Keys.A, () => GameProgress.SaveGame.TimeExtendsFound > 0, 40);
                Play.Put(1050, 319);
                Play.Hold(Keys.D, () => GameProgress.SaveGame.EchoesFound > 0, 40);
                // One extra-time pickup adds 200 ticks to the time gun's limit.
                Assert.Equal(slip + 200, GameProgress.SaveGame.TimeSlipLength);
                Assert.Equal(echoes + 1, GameProgress.SaveGame.PastEchoes);
                Gateway time = Gateway.list[(int)GateSelector.Type.TimeTravel];
                time.gates[0] = new Gate(1040, 319, Direction.Right, 4) { Time = Global.gametime };
                GatewayChecker.GatewayPlaced(GateSelector.Type.TimeTravel, 0);
                // A gate stamped now stands at now + the old limit, which would have ended it
                // before the pickup, and ends 200 ticks later at now + the new limit.
                Global.gametime += slip;
                GatewayChecker.Update();
                Assert.NotNull(time.gates[0]);
                Global.gametime += 200;
                GatewayChecker.Update();
                Assert.Null(time.gates[0]);
            }));
        }
    }
}

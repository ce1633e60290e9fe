using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace Gateways.Tests
{
    /// <summary>The gateway guns, time travel, the barrier, perma-gates and help points.</summary>
    public class GatewayTests
    {
        readonly ITestOutputHelper output;
        public GatewayTests(ITestOutputHelper output) { this.output = output; }

        static Player P { get { return Objects.player; } }

        /// <summary>A new game in a fresh slot, with its story bubbles dismissed.</summary>
        static void NewGame()
        {
            GameProgress.DeleteSave(GameProgress.SaveId);
            Input.SetPlayer(PlayerIndex.One);
            Play.Scene = new GameScene();
            for (int i = 0; i < 40; i++)
            {
                Play.Frame(2);
                if (Play.Field(Play.Scene, "thoughtbubble") != null)
                    Play.Press(Keys.Space);
            }
        }

        /// <summary>Holds a key until the test holds or the frames run out.</summary>
        static void Hold(Keys key, Func<bool> until, int frames = 600)
        {
            for (int i = 0; i < frames && !until(); i++)
                Play.Press(1, key);
        }

        /// <summary>Points the mouse at a map point and clicks a button there (1 left, 3 right).</summary>
        static void Fire(Vector target, int button)
        {
            Vector2 at = P.Mapping.MapToScreen(target, false);
            Mouse(at + new Vector2(3, 0), "");
            Mouse(at, "mousedown " + button);
            Mouse(at, "mouseup " + button);
        }

        /// <summary>The X pointer moves; SDL reads it again only once its events are pumped, which
        /// the harness's frames never do, so the pump is run here.</summary>
        static void Mouse(Vector2 at, string action)
        {
            Play.Mouse(at, action);
            Delegate pump = (Delegate)typeof(Game).Assembly.GetType("Sdl").GetField("PumpEvents").GetValue(null);
            for (int i = 0; i < 20 && Input.MousePos != at; i++) { System.Threading.Thread.Sleep(10); pump.DynamicInvoke(); Play.Frame(); }
            pump.DynamicInvoke();
            Play.Frame(2);
        }

        static Vector Tile(float x, float y) { return new Vector(x * 65536, y * 65536); }

        /// <summary>Trial mode off for the body (the level's right part), back on after it.</summary>
        static void FullGame(Action body)
        {
            try { Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode = false; body(); }
            finally { Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode = true; Play.Scene = new Title(false); }
        }

        [Fact]
        public void GatewayGunFiresTwoGatesThePlayerFallsThroughAndCCancels()
        {
            Play.Run(() =>
            {
                NewGame();
                P.SetPos(Tile(605, 533), 0x10000);
                Hold(Keys.D, () => GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway));
                Play.Frame(2);
                int x = P.Centre.MainX;
                Fire(Tile(x - 5, 533.5f), 1);
                Fire(Tile(x - 12, 499.5f), 3);
                Assert.True(Gateway.list[0].Valid);
                Assert.Equal(Direction.Right, Gateway.list[0].gates[0].Dirn);
                Assert.Equal(Direction.Left, Gateway.list[0].gates[1].Dirn);
                Hold(Keys.A, () => P.Pos.MainY < 510, 150);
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
                NewGame();
                GameProgress.SaveGame.CollectedPowerUp(PowerUp.PowerUpType.NormalGateway);
                P.SetPos(Tile(641, 533), 0x10000);
                Play.Frame(2);
                Fire(Tile(636, 533.5f), 1);
                Assert.True(Gateway.list[0].GatePlaced);
                Hold(Keys.D, () => P.Pos.MainX > 646, 60);
                Assert.True(P.Pos.MainX > 646);
                Assert.False(Gateway.list[0].GatePlaced);
                Play.Scene = new Title(false);
            });
        }

        [Fact]
        public void PermaGatePairOpensOnlyWhenSteppedOnThenLeadsUp()
        {
            Play.Run(() => FullGame(() =>
            {
                NewGame();
                P.SetPos(Tile(791, 533), 0x10000);
                Play.Frame(4);
                Assert.False(Gateway.list[4].GatePlaced);
                Hold(Keys.D, () => Gateway.list[4].Valid, 60);
                Assert.True(Gateway.list[4].Valid);
                Assert.Contains(1618, GameProgress.SaveGame.ActivePermaGates);
                Hold(Keys.D, () => P.Pos.MainY < 330, 120);
                Assert.True(P.Pos.MainY < 330);
            }));
        }

        [Fact]
        public void GatesStandOnlyOnConcreteWithRoomAndPassingScalesAndTurns()
        {
            Play.Run(() =>
            {
                Assert.Equal(Map.ValidGatePosFlags.Valid, Global.Map.ValidGatePosition(new Gate(600, 533, Direction.Right, 4)));
                Assert.Equal(Map.ValidGatePosFlags.Valid, Global.Map.ValidGatePosition(new Gate(610, 500, Direction.Left, 4)));
                Assert.NotEqual(Map.ValidGatePosFlags.Valid, Global.Map.ValidGatePosition(new Gate(630, 500, Direction.Left, 4)));
                Assert.NotEqual(Map.ValidGatePosFlags.Valid, Global.Map.ValidGatePosition(new Gate(794, 533, Direction.Right, 4)));
                Gateway gw = new Gateway(Effect_Gateway.Color.White);
                gw.gates[0] = new Gate(600, 533, Direction.Right, 6);
                gw.gates[1] = new Gate(610, 500, Direction.Left, 3);
                Assert.Equal(0x8000, gw.ScaleDiff(0));
                Assert.Equal(0x20000, gw.ScaleDiff(1));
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
                Gateway time = Gateway.list[(int)GateSelector.Type.TimeTravel];
                int limit = GameProgress.SaveGame.TimeSlipLength;
                time.gates[0] = new Gate(600, 533, Direction.Right, 4) { Time = 100 };
                GatewayChecker.GatewayPlaced(GateSelector.Type.TimeTravel, 0);
                Assert.True(Global.timetravel);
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
                Assert.Equal(110, Gateway.GetOtherTime());
                Assert.Equal(-50, time.TimeDiff(1));
                Global.gametime = 200;
                GatewayChecker.Update();
                Assert.False(time.Valid);
                Assert.False(Global.timetravel);
            });
        }
    }
}

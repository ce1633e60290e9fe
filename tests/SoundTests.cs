using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Gateways.Tests
{
    /// <summary>Sound effects through the real XACT banks, and the music choice.</summary>
    public class SoundTests
    {
        internal static Cue[] Cues
        {
            get { return ((Cue[])Play.Field(Global.soundman, "cuelist")).ToArray(); }
        }

        /// <summary>Whether the sound manager has started a new cue of this name since the
        /// snapshot (a new slot of its ring of cues; the ring reuses slots, so counting names by
        /// slot can miss a new cue that took the slot of an old one of the same name).</summary>
        internal static bool Started(Cue[] before, string name)
        {
            return Cues.Any(c => c != null && c.Name == name && !before.Contains(c));
        }

        [Fact]
        public void MenuKeysAndAJumpStartTheirCues()
        {
            Play.Run(() =>
            {
                try
                {
                    Assert.NotNull(Play.Field(Global.soundman, "soundBank"));
                    Play.StartTitle();
                    Play.Press(Keys.Enter);
                    Play.Frame(10);
                    Play.Press(Keys.Enter);
                    Play.Frame(10);
                    Cue[] before = Cues;
                    Play.Press(Keys.Down);
                    Assert.True(Started(before, "Menu_Change"));
                    Play.NewGame();
                    Play.Frame(30);
                    before = Cues;
                    Play.Press(Keys.Space);
                    Assert.True(Started(before, "Jump"));
                }
                finally { Play.Scene = new Title(false); }
            });
        }

        [Fact]
        public void APositionalCueIsHeardThroughAGateway()
        {
            Play.Run(() =>
            {
                try
                {
                    Play.NewGame();
                    // The Machine (Whirring_Computer, a loop) is far off in the end room; a
                    // gateway joins a wall beside the player to a wall beside the machine.
                    Vector source = Objects.GetId(1364).Centre;
                    Gateway gateway = Gateway.list[5];
                    Vector ear = Objects.player.Centre;
                    float direct = Global.LongDivide((source - ear).Dist(), 65536) * 0.15f;
                    gateway.SetGate(new Gate(ear.MainX - 2, ear.MainY + 2, Direction.Up, 4), 0);
                    gateway.SetGate(new Gate(source.MainX - 2, source.MainY + 1, Direction.Up, 4), 1);
                    float through = Global.LongDivide((source - gateway.gates[1].Centre).Dist() +
                        (gateway.gates[0].Centre - ear).Dist(), 65536) * 0.15f;
                    Assert.True(through < 196608 && direct > 393216);

                    Cue door = Global.soundman.PlaySound("Door_Open", source, 65536);
                    Assert.Equal(through, door.GetVariable("Distance"));
                    Cue loop = Global.soundman.PlaySound("Whirring_Computer", source, 65536);
                    Play.Frame(1);
                    Assert.True(loop.IsPlaying);
                    Assert.Equal(through, loop.GetVariable("Distance"));
                    Global.soundman.KillSounds();
                    Assert.True(loop.IsPlaying);
                }
                finally
                {
                    Gateway.list[5].SetGate(null, 0);
                    Gateway.list[5].SetGate(null, 1);
                    Play.Scene = new Title(false);
                }
            });
        }

        [Fact]
        public void TheAreaSongFadesInByThePlayersPosition()
        {
            Play.Run(() =>
            {
                try
                {
                    Play.NewGame();
                    Play.Frame(200);
                    // The start (tile 557, 533) is in the middle area.
                    Assert.Same(ContentStore.Music.ingame[1], MediaPlayer.Queue.ActiveSong);
                    Assert.Equal(MediaState.Playing, MediaPlayer.State);
                    Assert.Equal(Global.soundman.MusicVolume / 255f, MediaPlayer.Volume, 3);
                    // Into the end room (upper area, above row 422).
                    Array info = (Array)Play.Field(Objects.player, "info");
                    object main = info.GetValue((int)Play.Field(Objects.player, "main"));
                    main.GetType().GetField("pos").SetValue(main, new Vector(1040 << 16, 316 << 16));
                    info.SetValue(main, (int)Play.Field(Objects.player, "main"));
                    Play.Frame(40);
                    Assert.Same(ContentStore.Music.ingame[1], MediaPlayer.Queue.ActiveSong);
                    Assert.True(MediaPlayer.Volume < Global.soundman.MusicVolume / 255f);
                    Play.Frame(200);
                    Assert.Same(ContentStore.Music.ingame[0], MediaPlayer.Queue.ActiveSong);
                    Assert.Equal(Global.soundman.MusicVolume / 255f, MediaPlayer.Volume, 3);
                }
                finally { Play.Scene = new Title(false); }
            });
        }
    }
}

/*
 * Plays sound effects through XACT and background music through MediaPlayer, with effect volume
 * set by distance. One-shot effects go into a 64-slot ring of cues that reuses finished slots; a
 * fixed list of looping sounds is started once and then only has its distance variable adjusted.
 * Distances count paths through gateway pairs as well as the straight line. Update must run each
 * frame after the frame's PlaySound calls, since it pushes the nearest requested distance to each
 * loop and then resets it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;

namespace Gateways
{
    class SoundMan
    {
        const int MAX_SOUNDS = 64;
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        byte soundvol, musicvol;
        Cue[] cuelist = new Cue[MAX_SOUNDS];
        int curcue;
        Vector earpos;
        Song playingsong;
        float fadevolume;
        Dictionary<string, PersistentSound> persistentsounds;

        string[] soundlist = new string[]{
            "Bubbling_Potion",
            "Whirring_Computer",
            "Enemy_Meh_Loop",
            "Enemy_Tentacle_Loop",
            "Laser_Switch_Loop",
            "Water_Burst_Pipe"
        };

        public SoundMan()
        {
            try
            {
                MusicVolume = 128;
                audioEngine = new AudioEngine("Content/sfx/sfx.xgs");
                waveBank = new WaveBank(audioEngine, "Content/sfx/Wave Bank.xwb");
                soundBank = new SoundBank(audioEngine, "Content/sfx/Sound Bank.xsb");
            }
            catch (System.Exception)
            {
                // If any of the three files fails to load, all three are cleared and effects stay
                // silent while music still works.
                audioEngine = null;
                waveBank = null;
                soundBank = null;
            }
            SoundVolume = 128;

            //Create persistent sounds
            persistentsounds = new Dictionary<string, PersistentSound>();
            for (int i = 0; i < soundlist.Length; i++)
            {
                PersistentSound s = new PersistentSound();
                // Not yet in the dictionary, so this goes through the ring and starts the loop at
                // an effectively infinite distance.
                s.cue = PlaySound(soundlist[i], float.MaxValue);
                // The loop keeps no slot of the ring, so KillSounds and the ring leave it be.
                cuelist[curcue] = null;
                persistentsounds.Add(soundlist[i], s);
            }
        }

        public byte SoundVolume
        {
            get { return soundvol; }
            set
            {
                // Maps the 0 to 255 byte to a 0 to 1 volume on the Default category; 128 gives
                // about 0.5.
                if (audioEngine != null)
                    audioEngine.GetCategory("Default").SetVolume(value / 255.0f);
                soundvol = value;
            }
        }

        public byte MusicVolume
        {
            get { return musicvol; }
            set { musicvol = value; SetVolume(); }
        }

        public void SetEarPos(Vector pos)
        {
            earpos = pos;
        }

        public void PlayMusic(Song song)
        {
            try
            {
                // Works only on every eighth tick, moving the fade by 0.1 per step: a new song
                // fades the current one down and starts once the fade reaches zero, then the same
                // song fades back up to 1.
                if ((Global.ticker & 7) == 0)
                {
                    float prevvol = fadevolume;
                    if (song != playingsong)
                    {
                        if ((fadevolume -= 0.1f) <= 0)
                        {
                            MediaPlayer.Play(song);
                            playingsong = song;
                        }
                    }
                    else if ((fadevolume += 0.1f) > 1)
                        fadevolume = 1;

                    if (fadevolume != prevvol)
                        SetVolume();
                }
            }
            catch (System.Exception) { }
        }

        void SetVolume()
        {
            // Combined with the music setting: fade 1 and volume 128 give about 0.5.
            try { MediaPlayer.Volume = fadevolume * musicvol / 255; }
            catch (System.Exception) { }
        }

        public Cue PlaySound(string effect)
        {
            return PlaySound(effect, 0);
        }

        public Cue PlaySound(string effect, Vector pos, int scale)
        {
            float distance = GetDistance(pos, scale);

            return PlaySound(effect, distance);
        }

        public Cue PlaySound(string effect, float distance)
        {
            // Scales all distances, including ones from GetDistance, before they reach the cue's
            // Distance variable.
            distance *= 0.15f;

            if (persistentsounds.ContainsKey(effect))
            {
                PersistentSound s = persistentsounds[effect];
                // Several calls in one frame keep the nearest distance; no new cue is started for
                // a loop.
                if (distance < s.distance) s.distance = distance;
                return s.cue;
            }
            else
            {
                GetNextCue();
                if (soundBank != null)
                {
                    cuelist[curcue] = soundBank.GetCue(effect);
                    cuelist[curcue].SetVariable("Distance", distance);
                    cuelist[curcue].Play();
                }
                return cuelist[curcue];
            }
        }

        float GetDistance(Vector pos, int scale)
        {
            Vector dist = pos - earpos;
            int totdist = dist.Dist();

            for (int i = 0; i < Gateway.list.Count; i++)
            {
                if (i == 2) continue; //Ignore skip
                for (int j = 0; j < 2; j++)
                {
                    if (Gateway.list[i].Valid)
                    {
                        Vector gate = Gateway.list[i].gates[j].Centre;
                        Vector othergate = Gateway.list[i].gates[1-j].Centre;
                        Vector partdist = pos - gate;
                        // Path from the source into one gate and out of its partner to the
                        // listener: 100 to the gate plus 200 from the partner beats a straight
                        // 1000, giving 300.
                        int d = partdist.Dist() + (othergate - earpos).Dist();
                        if (d < totdist)
                            totdist = d;
                    }
                }
            }
            return Global.LongDivide(totdist, scale);
        }

        void GetNextCue()
        {
            // Starts after the last slot used and skips slots whose cue is still playing; empty or
            // stopped slots are taken.
            int tries = 0;
            do
            {
                // If all 64 cues are playing at the same time, the slot after a full round is
                // reused.
                if (++curcue == MAX_SOUNDS)
                    curcue = 0;
            }
            while (cuelist[curcue] != null && cuelist[curcue].IsPlaying && ++tries < MAX_SOUNDS);
        }

        public void KillSounds()
        {
            for (int i = 0; i < MAX_SOUNDS; i++)
            {
                if (cuelist[i] != null)
                {
                    cuelist[i].Stop(AudioStopOptions.Immediate);
                    cuelist[i] = null;
                }
            }
        }

        public void Update()
        {
            // Pushes each loop's nearest distance from this frame and resets it, so a loop nobody
            // requested is moved to the maximum distance.
            for (int i = 0; i < soundlist.Length; i++)
                persistentsounds[soundlist[i]].SetDistance();
            
            if (audioEngine != null)
                audioEngine.Update();
        }

        class PersistentSound
        {
            public Cue cue;
            public float distance;

            public PersistentSound()
            {
                // float.MaxValue means no PlaySound call asked for this loop since the last
                // update.
                distance = float.MaxValue;
            }

            public void SetDistance()
            {
                if (cue != null)
                    cue.SetVariable("Distance", distance);
                distance = float.MaxValue;
            }
        }
    }
}

/*
 * Simulates a hostile ship whose position, animation and damage are all computed from game time,
 * so any moment, including an earlier one, can be drawn from stored data. The constructor reads
 * the type and parameters from the level stream and precomputes motion timings for monkeys and
 * mice. GetInfoAtTime then picks a path for the type (back-and-forth walk, sine ellipse,
 * rectangle, or wait-and-dash) and copies the creature position to the tentacle, glass, body and
 * zap layers. Hits are stored as a sorted list of tick times, and GetLives replays them, with the
 * mouse reset points, to give lives and death state at any time; Update, SetLight, Render and
 * IsDead all read that. CancelFutureEvents drops hits at or after the present so a new timeline
 * can record its own.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Gateways
{
    class Enemy : GameObject
    {
        private const int INVULNERABLE = 10;
        private const int DEATHTIME = 60;

        /// <summary>
        /// Fixed-point values use 0x10000 (Vector.MAIN_SCALE) as one unit, so the monkey's turn distance is
        /// three units before scaling by the object's scale.
        /// </summary>
        private const int MONKEY_TURN_DIST = 196608;
        /// <summary>
        /// MOUSE_SPEED is a quarter unit per tick and MOUSE_ACCEL_DIST two units, the distance
        /// covered both while speeding up and while slowing down.
        /// </summary>
        private const int MOUSE_SPEED = 16384;
        private const int MOUSE_ACCEL_DIST = 131072;
        /// <summary>
        /// Ticks the mouse waits at the start of each leg before moving.
        /// </summary>
        private const int MOUSE_WAIT_TIME = 60;

        //Enemy Properties
        public enum EnemyType
        {
            Monkey,
            Robot,
            Brain,
            Mouse
        }

        /// <summary>
        /// Five pre-built variants of each burst. A hit picks one by its time modulo 5, so the same
        /// hit shows the same pattern every time it is drawn.
        /// </summary>
        static private GlassPart[] bigburst = new GlassPart[5];
        static private GlassPart[] smallburst = new GlassPart[5];
        static private GlassPart[] bloodsplat = new GlassPart[5];
        static Enemy()
        {
            //Create the 5 random variations of glass particles
            for (int i = 0; i < 5; i++)
            {
                bigburst[i] = new GlassPart(ContentStore.Enemies.brokenglass, 4, 2);
                bigburst[i].Create(150, 10f, 0.2f, 40, 60);

                smallburst[i] = new GlassPart(ContentStore.Enemies.brokenglass, 4, 2);
                smallburst[i].Create(40, 5f, 0.2f, 40, 60);

                bloodsplat[i] = new GlassPart(ContentStore.Enemies.blood, 3, 2);
                bloodsplat[i].Create(50, 8f, 0.15f, 40, 60);
            }
        }

        /// <summary>
        /// The meaning of param1 to param4 depends on the type: monkey and mouse travel distance in
        /// param1, robot amplitudes in param1 and param2 with angular rates in param3 and param4,
        /// and brain rectangle sides in param1 and param2.
        /// </summary>
        private EnemyType enemytype;
        private int body;
        private int speed;
        private Vector startpos;
        private int param1;
        private int param2;
        private int param3;
        private int param4;
        /// <summary>
        /// Shifts the motion cycle, so enemies on the same path need not move in step.
        /// </summary>
        private int timeoffset;

        /// <summary>
        /// Recomputed on each update while alive, from the player's position relative to the
        /// enemy's up direction.
        /// </summary>
        private bool playerabove;
        /// <summary>
        /// Ticks left before contact is checked again after a hit.
        /// </summary>
        private int hitbackoff;

        //Variables used for monkeys 
        private int monkeyturndist;
        private int monkeyturntime;
        private int monkeyturnaccell;
        private int monkeynonturndist;

        //Variables used for mice
        private int mouseaccel;
        private int mouseacceltime;
        private int mousemovetime;
        private int mouseperiod;

        /// <summary>
        /// Tick times at which the enemy was hit, kept in ascending order.
        /// </summary>
        private List<int> hittimes;

        /// <summary>
        /// The base constructor reads the common fields first; the enemy fields then follow in a
        /// fixed order that must match the level data.
        /// </summary>
        public Enemy(System.IO.BinaryReader reader)
            : base(reader)
        {
            startpos = this.info[0].pos;
            Direction up = this.info[0].up;
            int scale = this.info[0].scale;
            this.flags |= GameObject.Flags.Transmittable | GameObject.Flags.HasAlpha | GameObject.Flags.CustomRender;
            this.info = new ObjectInfo[5];

            //Read in custom properties
            enemytype = (EnemyType)reader.ReadInt32();
            body = reader.ReadInt32();
            speed = reader.ReadInt32();
            param1 = reader.ReadInt32();
            param2 = reader.ReadInt32();
            param3 = reader.ReadInt32();
            param4 = reader.ReadInt32();
            timeoffset = reader.ReadInt32();

            //Calulate variables used for monkeys
            if (enemytype == EnemyType.Monkey && param1 > 0)
            {
                // The turn distance is the stretch at each end of the walk spent speeding up or
                // slowing down. If param1 is shorter than two of them, the walk is all turning,
                // with each turn half of param1.
                speed = Global.LongMultiply(speed, scale);
                monkeyturndist = Global.LongMultiply(MONKEY_TURN_DIST, scale);
                monkeynonturndist = param1 - monkeyturndist * 2;
                if (monkeynonturndist < 0)
                {
                    monkeynonturndist = 0;
                    monkeyturndist = param1 / 2;
                }
                // Constant acceleration from 0 to speed covers speed * t / 2, so t = 2 * turndist
                // / speed. With monkeyturndist 196608 and speed 16384 this gives 24 ticks, and
                // monkeyturnaccell is 682.
                monkeyturntime = 2 * monkeyturndist / speed;
                monkeyturnaccell = speed / monkeyturntime;
            }

            //Calculate variables used for mice
            if (enemytype == Enemy.EnemyType.Mouse)
            {
                // One mouse leg is wait, accelerate, cruise and decelerate; mouseperiod is its
                // length in ticks and param1 its distance.
                mouseaccel = (int)Global.CalcAccel(0, MOUSE_SPEED, MOUSE_ACCEL_DIST);
                mouseacceltime = MOUSE_SPEED / mouseaccel;
                mousemovetime = (param1 - MOUSE_ACCEL_DIST * 2) / MOUSE_SPEED;
                mouseperiod = MOUSE_WAIT_TIME + 2 * mouseacceltime + mousemovetime;
            }

            hittimes = new List<int>();

            //Setup the texture & info
            this.info[0].Init();
            // Layers: 0 creature, 1 tentacles, 2 glass, 3 ship body chosen by body, 4 zap, which
            // starts transparent.
            this.info[0].tex = ContentStore.Enemies.monkey[0];
            this.info[0].up = up;
            this.info[0].scale = scale;
            this.info[0].pos = startpos;
            this.info[0].size = new Vector(0x24000, 0x24000);

            this.info[1].Init();
            this.info[1].tex = ContentStore.Enemies.tenticles[0];
            this.info[1].up = up;
            this.info[1].scale = scale;
            this.info[1].pos = startpos;
            this.info[1].size = new Vector(0x24000, 0x24000);

            this.info[2].Init();
            this.info[2].tex = ContentStore.Enemies.shipglass[0];
            this.info[2].up = up;
            this.info[2].scale = scale;
            this.info[2].pos = startpos;
            this.info[2].size = new Vector(0x24000, 0x24000);
            
            this.info[3].Init();
            this.info[3].tex = ContentStore.Enemies.shipbody[body];
            this.info[3].up = up;
            this.info[3].scale = scale;
            this.info[3].pos = startpos;
            this.info[3].size = new Vector(0x24000, 0x24000);

            this.info[4].Init();
            this.info[4].tex = ContentStore.Enemies.zap[0];
            this.info[4].up = up;
            this.info[4].scale = scale;
            this.info[4].pos = startpos;
            this.info[4].size = new Vector(0x24000, 0x24000);
            this.info[4].color = Color.Transparent;

            Init();
        }

        public override UpdateAction Update()
        {
            UpdateAction update = base.Update();

            //See if the player has hit us or we have hit the player
            if (hitbackoff > 0)
                hitbackoff--;
            else
            {
                // Contact is only checked while the enemy is alive, and at most once every
                // INVULNERABLE ticks after a hit.
                int? deathtime = Dead(Global.gametime);

                // Contact is tested before playerabove is recomputed below, so it uses the value
                // from the previous update.
                if (deathtime == null)
                {
                    if (Objects.player.Hit(info[main].pos, Size))
                    {
                        Objects.player.HitEnemy(this, playerabove);
                        hitbackoff = INVULNERABLE;
                    }
                }
            }

            // Nothing below runs once the enemy is dying or dead.
            int? dt = Dead(Global.gametime);
            if (dt != null)
                return update;

            //Work out if the player is above us
            switch (info[main].up)
            {
                // Above means wholly beyond the enemy's top edge along its up direction; for Up,
                // the player's bottom (y + height) is at or above the enemy's y.
                case Direction.Up: playerabove = Objects.player.Pos.y + Objects.player.Size.y <= info[main].pos.y; break;
                case Direction.Down: playerabove = Objects.player.Pos.y >= info[main].pos.y + info[main].size.y; break;
                case Direction.Left: playerabove = Objects.player.Pos.x + Objects.player.Size.x <= info[main].pos.x; break;
                case Direction.Right: playerabove = Objects.player.Pos.x >= info[main].pos.x + info[main].size.x; break;
            }

            //Hum the death ray!
            Global.soundman.PlaySound("Enemy_Meh_Loop", Centre, info[main].scale);
            Global.soundman.PlaySound("Enemy_Tentacle_Loop", Centre, info[main].scale);

            // A hit recorded for this exact tick plays the destroyed sound. Lives counts only hits
            // before its time argument, so gametime + 1 includes this hit, and the short sound is
            // used when lives remain.
            for (int i = 0; i < hittimes.Count; i++)
                if (hittimes[i] == Global.gametime)
                    if (Lives(Global.gametime + 1) > 0)
                        Global.soundman.PlaySound("Enemy_Destroyed_Short", Centre, info[main].scale);
                    else
                        Global.soundman.PlaySound("Enemy_Destroyed", Centre, info[main].scale);

            // Fires at the start of every second mouse period, when an outward leg begins its
            // zapping wait.
            if (enemytype == Enemy.EnemyType.Mouse && (timeoffset + Global.gametime) % (mouseperiod * 2) == 0)
                Global.soundman.PlaySound("Enemy_Recharge", Centre, info[main].scale);

            return update;
        }

        /// <summary>
        /// Dead is null while alive, so the lifted &amp; gives null, the test fails and the light
        /// shows. While dying, bit 4 of the ticks left toggles every 4 ticks and blinks the light;
        /// at 0 it stays off.
        /// </summary>
        public override void SetLight(Map.Mapping mapping, int time)
        {
            //No light while the dying flash is off, or once dead
            if ((Dead(time) & 4) == 0)
                return;

            GetInfoAtTime(time, ref tempinfo);
            // The light is offset half a unit and a quarter unit from the main layer position, its
            // radius pulses by 30 percent, and it is scaled to the enemy's width in units.
            Vector pos = tempinfo[main].GetPos(new Vector(0x8000, -0x4000));
            float radius = 0.5f;
            radius *= 1 + 0.3f * (float)Math.Sin(Global.gametime * 0.1f);
            radius *= (float)Size.x / 0x10000;
            Effect_Lighting.AddCircleLight(mapping, pos, radius, Color.Red);
        }
        
        //For checking if can pass the gateway
        public bool IsDead
        {
            get
            {
                // During time travel the enemy never counts as dead.
                if (Global.timetravel)
                    return false;

                int? deathtime = Dead(Global.gametime);
                // True only once the death animation has fully run; a dying enemy still returns
                // false.
                if (deathtime == null || deathtime > 0)
                    return false;

                return true;
            }
        }

        public void LoseLife()
        {
            // Body 3 never records hits.
            if (body == 3)
                return;

            // Int32.MaxValue counts every stored hit, so an enemy already doomed by a recorded hit
            // takes no more.
            if (Dead(Int32.MaxValue) != null)
                return;

            //Sort so the most recent losatlife is last
            int i = 0;
            // The new hit goes before any hit at or after now, which keeps the list sorted.
            while (i < hittimes.Count && Global.gametime > hittimes[i])
                i++;
            hittimes.Insert(i, Global.gametime);
        }
        /// <summary>
        /// Example: a hit at 100 asked about at 105 returns 5; at 100 or at 110 it returns 0.
        /// </summary>
        private int Invulnerable(int time)
        {
            for (int i = 0; i < hittimes.Count; i++)
            {
                // Invulnerability covers the ticks strictly after a hit and before INVULNERABLE
                // ticks have passed. It returns the number of ticks left.
                if (time > hittimes[i] && time < hittimes[i] + INVULNERABLE)
                {
                    return hittimes[i] + INVULNERABLE - time;
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns null while alive; otherwise the ticks left of DEATHTIME since the killing hit,
        /// clamped at 0.
        /// </summary>
        private int? Dead(int time)
        {
            int lastid;
            int lives = GetLives(time, out lastid);

            //If we aren't alive, we are either dead, or just been hit
            if (lives == 0)
            {
                // GetLives stops right after the killing hit, so lastid - 1 indexes it. lives can
                // only be 0 after at least one hit.
                int timeleft = hittimes[lastid - 1] + DEATHTIME - time;
                if (timeleft > 0)
                    return timeleft;
                else
                    return 0;
            }
            return null;
        }
        private int Lives(int time)
        {
            int lastid;
            return GetLives(time, out lastid);
        }
        /// <summary>
        /// Replays hits strictly before time, starting from MaxLives and losing one per hit, and
        /// restores MaxLives when a mouse reset point lies between two hits. Counting stops at
        /// zero, so later hits are ignored, and lastid ends as the number of hits used.
        /// </summary>
        private int GetLives(int time, out int lastid)
        {
            //By default the enemy has max lives
            int lives = MaxLives;
            int lasthittime = 0;
            int i = 0;

            while (i < hittimes.Count && time > hittimes[i] && lives > 0)
            {
                //Any resetpoints will reset the lives to MAX_LIVES, and reset the length of phase
                if (ResetLives(hittimes[i], lasthittime))
                    lives = MaxLives;
                lives--;
                lasthittime = hittimes[i];
                i++;
            }

            // A reset after the last counted hit also restores full lives at time itself.
            if (lives > 0 && ResetLives(time, lasthittime))
                lives = MaxLives;

            lastid = i;
            return lives;
        }
        /// <summary>
        /// offset is where lasthittime falls in a cycle of two mouse periods, an outward and a
        /// return leg. Example with mouseperiod 100 and timeoffset 0: lasthittime 250 gives offset
        /// 50, inside the 60-tick wait, so it resets. lasthittime 270 gives offset 70 and resets
        /// only once time passes 270 - 70 + 200 = 400.
        /// </summary>
        private bool ResetLives(int time, int lasthittime)
        {
            //Only the mouse has reset points
            if (enemytype != EnemyType.Mouse)
                return false;

            //See what position we are in the mouse period
            int offset = timeoffset + lasthittime;
            offset %= mouseperiod * 2;

            //If we are right at the start of it's period, we have been reset
            if (offset < MOUSE_WAIT_TIME)
                return true;

            //If the period has fully passed since the last hittime, we have reset
            return (time > lasthittime - offset + mouseperiod * 2);
        }
        /// <summary>
        /// Lives per body: body 1 has 3, body 2 has 5, any other body 1.
        /// </summary>
        private int MaxLives
        {
            get
            {
                if (body == 1)
                    return 3;
                else if (body == 2)
                    return 5;
                else
                    return 1;
            }
        }

        //Remove all the future events so we can have new ones
        public override void CancelFutureEvents()
        {
            //Find the first hit that is still in the future
            int i = 0;
            // Hits at or after the current tick are removed; earlier ones stay as history.
            while (i < hittimes.Count && Global.gametime > hittimes[i])
                i++;
            hittimes.RemoveRange(i, hittimes.Count - i);

            base.CancelFutureEvents();
        }

        //Render the ship, then the bursts of any recent hits
        public override void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Map.Mapping mapping, int time)
        {
            //While dying the ship flashes, and it vanishes once dead
            if ((Dead(time) & 4) != 0)
                base.Render(batch, mapping, time);

            // The ship is drawn while alive and on alternate 4-tick spans while dying, as in
            // SetLight. This loop then repeats the GetLives replay, so each hit knows whether it
            // was the killing one.
            int lasthittime = 0;
            int lives = MaxLives;
            for (int i = 0; i < hittimes.Count && lives > 0; i++)
            {
                if (time > hittimes[i])
                {
                    //Any resetpoints will reset the lives to MAX_LIVES
                    if (ResetLives(hittimes[i], lasthittime))
                        lives = MaxLives;
                    lives--;

                    // Only hits within DEATHTIME ticks of time still have particles to show.
                    if (time < hittimes[i] + DEATHTIME)
                    {
                        // The particles draw outside the SpriteBatch, so the batch is ended here
                        // and begun again afterwards with the states given below.
                        batch.End();
                        Vector pos;
                        GlassPart glasspart;

                        // Particles start from where the enemy was at the moment of the hit, not
                        // where it is now.
                        GetInfoAtTime(hittimes[i], ref tempinfo);
                        pos = tempinfo[main].GetPos(new Vector(0x8000, 0x2000));

                        // The killing hit gets the big glass burst plus blood; earlier hits get
                        // the small burst.
                        if (lives == 0)
                            glasspart = bigburst[hittimes[i] % bigburst.Length];
                        else
                            glasspart = smallburst[hittimes[i] % smallburst.Length];

                        glasspart.Draw(mapping, pos, Scale, time - hittimes[i]);

                        if (lives == 0)
                        {
                            glasspart = bloodsplat[hittimes[i] % bloodsplat.Length];
                            glasspart.Draw(mapping, pos, Scale, time - hittimes[i]);
                        }

                        batch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred,
                            Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend,
                            Microsoft.Xna.Framework.Graphics.SamplerState.LinearClamp,
                            Global.stencilstate,
                            Microsoft.Xna.Framework.Graphics.RasterizerState.CullCounterClockwise);
                    }
                }

                lasthittime = hittimes[i];
            }
        }

        protected override void GetInfoAtTime(int time, ref ObjectInfo[] info)
        {
            int lives = Lives(time);

            //See which glass state we are at
            int glassframe = 0;
            // Glass frame by damage: body 1 shows 0, 2 and 4 for 3, 2 and 1 lives; body 2 shows 5
            // - lives, so 0 to 4; any body shows 5 at zero lives.
            if(body == 1)
            {
                if(lives == 2) glassframe = 2;
                if(lives == 1) glassframe = 4;
            }
            if(body == 2) 
                glassframe = 5 - lives;
            if(lives == 0) 
                glassframe = 5;

            //Animated Tenticles
            info[1].tex = ContentStore.Enemies.tenticles[(time / 8) % 12];

            //The glass state
            info[2].tex = ContentStore.Enemies.shipglass[glassframe];

            if (enemytype == EnemyType.Monkey)
                GetMonkeyInfoAtTime(time, ref info);
            if (enemytype == EnemyType.Robot)
                GetRobotInfoAtTime(time, ref info);
            if (enemytype == EnemyType.Brain)
                GetBrainInfoAtTime(time, ref info);
            if (enemytype == Enemy.EnemyType.Mouse)
                GetMouseInfoAtTime(time, ref info);

            // No creature is drawn once lives run out. Each per-type method sets the position of
            // layer 0 only, and the loop after this copies it to every other layer.
            if (lives == 0)
                info[0].tex = null;

            //Set all the rest of the objects to match the main
            for (int i = 1; i < info.Length; i++)
                info[i].pos = info[0].pos;
        }

        /// <summary>
        /// legtime is one pass along param1, the cruise time plus a turn at each end; the full
        /// cycle walks out and back in 2 * legtime ticks.
        /// </summary>
        private void GetMonkeyInfoAtTime(int time, ref ObjectInfo[] info)
        {
            //Monkeys have a full animation & rotation cycle
            int legtime = monkeynonturndist / speed + 2 * monkeyturntime;
            int offtime = timeoffset + time;
            int frame = (time / 12) % 8;

            //Position the base position
            info[0].tex = ContentStore.Enemies.monkey[frame];
            info[0].pos = startpos;
            // A zero distance leaves the monkey at startpos, still playing the walk animation.
            if (param1 == 0)
                return;

            offtime %= 2 * legtime;
            int distance = 0;

            // The first half of the cycle walks outward unflipped and the second walks back
            // flipped. With a 6-tick step, CalcTurnFrame then shows turn frames 8, 9, 10 in the
            // last 15 ticks of a leg, and 10, 11, 12 in the first 15 ticks of the next, where it
            // also flips back to the previous leg's facing.
            if (offtime < legtime)
            {
                distance = GetMonkeyDist(offtime);
                info[0].fliphor = false;
            }
            else
            {
                distance = param1 - GetMonkeyDist(offtime - legtime);
                info[0].fliphor = true;
            }

            //See what part of the turn cycle we are in, and switch the flip if necessary
            if (CalcTurnFrame(offtime % legtime, legtime, 6, ref frame))
                info[0].fliphor = !info[0].fliphor;

            // Distance runs along the surface: +x for Up, -x for Down, +y for Right, -y for Left.
            switch (Up)
            {
                case Direction.Up: info[main].pos.x += distance; break;
                case Direction.Down: info[main].pos.x -= distance; break;
                case Direction.Right: info[main].pos.y += distance; break;
                case Direction.Left: info[main].pos.y -= distance; break;
            }
        }
        //Calculates the monkeys distance moved at time.
        //Time is in ticks
        private int GetMonkeyDist(int time)
        {
            // Three phases: speed up over monkeyturntime ticks, cruise at speed, then slow down.
            // With the constructor's example values, t = 24 in the first branch gives 682 * 576 /
            // 2 = 196416, a little under monkeyturndist because of integer division.
            int constanttimeatspeed = monkeynonturndist / speed;
            int distance;
            //At the start the monkey is accelerating
            if (time < monkeyturntime)
                distance = monkeyturnaccell * time * time / 2;
            //Then the monkey constantly moves in the middle section of the track
            else if (time < monkeyturntime + constanttimeatspeed)
            {
                time -= monkeyturntime;
                distance = monkeyturndist + speed * time;
            }
            //And it ends by decelerating to the end point
            else
            {
                time -= monkeyturntime + constanttimeatspeed;
                distance = monkeyturndist + monkeynonturndist;
                distance += speed * time - monkeyturnaccell * time * time / 2;
            }
            return distance;
        }

        //Robots have an elliptical motion
        private void GetRobotInfoAtTime(int time, ref ObjectInfo[] info)
        {
            //Wave periods are based on param3 and param4 as angular rates
            int uperiod = (int)(MathHelper.TwoPi / (param3 / 65536f));
            // param3 and param4 are radians per tick in 16.16 fixed point. param3 = 6554 is about
            // 0.1 radians per tick, which gives a period of 62 ticks after truncation.
            int vperiod = (int)(MathHelper.TwoPi / (param4 / 65536f));
            //The offset gives the start part in each wave, given a timeoffset 
            int uoffset = (timeoffset + time) % uperiod;
            int voffset = (timeoffset + time) % vperiod;
            int frame = (time / 12) % 8;

            //Place the centre of the ellipse at one half the amplitude
            info[0].pos = startpos + new Vector(param1 / 2, param2 / 2);

            //Calculate positions st they line up with a full rotation back to original pos
            double uphase = (double)MathHelper.TwoPi * uoffset / uperiod;
            double vphase = (double)MathHelper.TwoPi * voffset / vperiod;

            //Each axis follows its own sine wave
            double uwave = Math.Sin(uphase);
            double vwave = Math.Sin(vphase);

            // The centre sits at startpos plus half of param1 and param2, and the sine moves half
            // an amplitude either way, so the robot spans startpos to startpos + param1 or param2.
            // Only Up and Down facings move it.
            switch (Up)
            {
                case Direction.Up: info[0].pos.x += (int)(param1 * uwave / 2); info[0].pos.y += (int)(param2 * vwave / 2); break;
                case Direction.Down: info[0].pos.x -= (int)(param1 * uwave / 2); info[0].pos.y -= (int)(param2 * vwave / 2); break;
            }

            // The facing flips while uphase is between pi/2 and 3pi/2, where the sine is falling.
            info[0].fliphor = uphase > MathHelper.PiOver2 && uphase < 3 * (double)MathHelper.PiOver2;

            //See what part of the turn cycle we are in, and switch the flip if necessary
            if (CalcTurnFrame((uphase + MathHelper.PiOver2) % MathHelper.Pi, MathHelper.Pi, 0.2f, ref frame))
                info[0].fliphor = !info[0].fliphor;

            // Shifting uphase by pi/2 puts value 0 at each sine peak, where the motion along x
            // reverses, so turn frames cover 0.5 radians either side of it in 0.2-radian steps.
            info[0].tex = ContentStore.Enemies.robot[frame];
        }

        /// <summary>
        /// Picks turning frames near the start (10, 11, 12) and the end (8, 9, 10) of a span of
        /// length endvalue, each lasting about one turnstep. It returns true only in the first 2.5
        /// turnsteps; elsewhere frame keeps the value the caller gave it.
        /// </summary>
        private bool CalcTurnFrame(double value, double endvalue, double turnstep, ref int frame)
        {
            if (value < turnstep / 2)
                frame = 10;
            else if (value < 3 * turnstep / 2)
                frame = 11;
            else if (value < 5 * turnstep / 2)
                frame = 12;

            //If we arn't past the initial turning points, we haven't changed flip
            if (value < 5 * turnstep / 2)
                return true;

            //The final turning frames keep the current flip
            if (value > endvalue - turnstep / 2)
                frame = 10;
            else if (value > endvalue - 3 * turnstep / 2)
                frame = 9;
            else if (value > endvalue - 5 * turnstep / 2)
                frame = 8;

            return false;
        }

        //Brains move around a rectangle given by param1 and param2
        private void GetBrainInfoAtTime(int time, ref ObjectInfo[] info)
        {
            // Ticks per side are the side length over the scaled speed. The loop runs along x,
            // along y, back along x, then back along y, and repeats every totalperiod.
            int brainoffset = timeoffset + time;

            //There are four legs, two along each side of the rectangle
            int period1 = Math.Abs(param1) / Global.LongMultiply(speed, info[main].scale);
            int period2 = Math.Abs(param2) / Global.LongMultiply(speed, info[main].scale);
            int totalperiod = 2 * (period1 + period2);

            info[0].tex = ContentStore.Enemies.brain[(time / 12) % 8];
            info[0].pos = startpos;
            // A zero param1 leaves the brain at startpos.
            if (param1 == 0)
                return;

            brainoffset %= totalperiod;
            if (brainoffset < period1)
            {
                if (param1 > 0)
                {
                    info[0].pos.x += Global.LongMultiply(brainoffset * speed, info[main].scale);
                    info[0].fliphor = false;
                }
                else
                {
                    info[0].pos.x -= Global.LongMultiply(brainoffset * speed, info[main].scale);
                    info[0].fliphor = true;
                }
            }
            else if (brainoffset < period1 + period2)
            {
                brainoffset -= period1;
                info[0].pos.x += param1;
                if (param2 > 0)
                {
                    info[0].pos.y += Global.LongMultiply(brainoffset * speed, info[main].scale);
                }
                else
                {
                    info[0].pos.y -= Global.LongMultiply(brainoffset * speed, info[main].scale);
                }
                // The y sides play frames 8 to 12 spread evenly along the side; halfway along
                // gives 8 + 2 = 10.
                double pos = (double)brainoffset / period2;

                int frame = 8 + (int)(5 * pos);
                info[0].tex = ContentStore.Enemies.brain[frame];
                if (param1 > 0)
                    info[0].fliphor = false;
                else
                    info[0].fliphor = true;
            }
            else if (brainoffset < 2 * period1 + period2)
            {
                brainoffset -= (period1 + period2);
                // The third side starts at the corner param1 across and param2 along y, and runs
                // back along x.
                info[0].pos.y += param2;
                if (param1 > 0)
                {
                    info[0].pos.x += (param1 - Global.LongMultiply(brainoffset * speed, info[main].scale));
                    info[0].fliphor = true;
                }
                else
                {
                    info[0].pos.x += (param1 + Global.LongMultiply(brainoffset * speed, info[main].scale));
                    info[0].fliphor = false;
                }
            }
            else
            {
                // The last side returns along y from param2 to startpos.
                brainoffset -= (2 * period1 + period2);
                if (param2 > 0)
                {
                    info[0].pos.y += param2 - Global.LongMultiply(brainoffset * speed, info[main].scale);
                }
                else 
                {
                    info[0].pos.y += param2 + Global.LongMultiply(brainoffset * speed, info[main].scale);
                }
                double pos = (double)brainoffset / period2;

                int frame = 8 + (int)(5 * pos);
                info[0].tex = ContentStore.Enemies.brain[frame];
                if (param1 > 0)
                    info[0].fliphor = true;
                else
                    info[0].fliphor = false;
            }
        }

        private void GetMouseInfoAtTime(int time, ref ObjectInfo[] info)
        {
            int mouseoffset = timeoffset + time;
            info[0].tex = ContentStore.Enemies.rabbit[(time / 12) % 8];
            info[0].pos = startpos;

            // The zap sprite and its mirroring come from RndSeq of time / 2, so they change at
            // most every 2 ticks. The zap stays transparent unless a waiting segment below shows
            // it.
            int rnd = Global.RndSeq(time / 2);
            info[4].tex = ContentStore.Enemies.zap[rnd % 6];
            info[4].fliphor = (rnd & 8) == 0;
            info[4].color = Color.Transparent;

            //The time is split into 4 segment
            mouseoffset %= mouseperiod * 4;

            // Four legs of mouseperiod each: out to +param1, back, out to -param1, back. The zap
            // shows only during the wait at the start of each outward leg.
            if (mouseoffset < mouseperiod)
            {
                // The mouse moves along x only, whatever its facing.
                info[main].pos.x += GetMouseDist(mouseoffset % mouseperiod);
                info[0].fliphor = false;

                if (mouseoffset % mouseperiod < MOUSE_WAIT_TIME)
                    info[4].color = Color.White;
            }
            else if (mouseoffset < 2 * mouseperiod)
            {
                mouseoffset -= mouseperiod;
                info[main].pos.x += (param1 - GetMouseDist(mouseoffset % mouseperiod));
                info[0].fliphor = true;
            }
            else if (mouseoffset < 3 * mouseperiod)
            {
                mouseoffset -= 2 * mouseperiod;
                info[main].pos.x -= GetMouseDist(mouseoffset % mouseperiod);
                info[0].fliphor = true;

                if (mouseoffset % mouseperiod < MOUSE_WAIT_TIME)
                    info[4].color = Color.White;
            }
            else
            {
                mouseoffset -= 3 * mouseperiod;
                info[main].pos.x -= param1 - GetMouseDist(mouseoffset % mouseperiod);
                info[0].fliphor = false;
            }
        }
        /// <summary>
        /// Same shape as the monkey's walk, but it waits MOUSE_WAIT_TIME first and ends at param1.
        /// The cruise branch starts from MOUSE_ACCEL_DIST, taken as the distance covered while
        /// accelerating.
        /// </summary>
        private int GetMouseDist(int time)
        {
            int dist;
            if (time < MOUSE_WAIT_TIME)
                dist = 0;
            else if (time < MOUSE_WAIT_TIME + mouseacceltime)
            {
                int t = time - MOUSE_WAIT_TIME;
                dist = mouseaccel * t * t / 2;
            }
            else if (time < MOUSE_WAIT_TIME + mouseacceltime + mousemovetime)
            {
                int t = time - (MOUSE_WAIT_TIME + mouseacceltime);
                dist = MOUSE_ACCEL_DIST + MOUSE_SPEED * t;
            }
            else
            {
                int t = time - (MOUSE_WAIT_TIME + mouseacceltime + mousemovetime);
                dist = param1 - MOUSE_ACCEL_DIST;
                dist += MOUSE_SPEED * t - mouseaccel * t * t / 2;
            }

            return dist;
        }

        //A particle emitter that makes the objects shatter
        private class GlassPart : Particles
        {
            public GlassPart(Microsoft.Xna.Framework.Graphics.Texture2D tex, int texsplitx, int texsplity)
                : base(tex, texsplitx, texsplity)
            {
            }

            /// <summary>
            /// Builds one fixed burst of count particles, each with a random velocity, gravity and
            /// lifetime from the callback handed to Init.
            /// </summary>
            public void Create(int count, float popdist, float gravity, int mintime, int maxtime)
            {
                // Each velocity component is popdist * tan(a) / tan(max), with a uniform in [0,
                // maxspeedangle), so most components are small and few come near popdist. a at
                // half the range gives about 0.74 / 3.23, roughly 0.23 * popdist.
                float maxspeedangle = 1.2707963f;
                float maxpopvalue = (float)Math.Tan(maxspeedangle);

                CreateCallback callback = 
                    delegate(ref Vector4 vector, ref Vector4 rotationtime, ref Vector2 sndvector)
                    {
                        float ax = Global.RndFloat() * maxspeedangle;
                        float ay = Global.RndFloat() * maxspeedangle;
                        vector.X = popdist * (float)Math.Tan(ax) / maxpopvalue;
                        vector.Y = popdist * (float)Math.Tan(ay) / maxpopvalue;
                        // Random signs spread the particles in all four directions.
                        if(Global.rnd.Next(2) == 0)
                            vector.X = -vector.X;
                        if(Global.rnd.Next(2) == 0)
                            vector.Y = -vector.Y;
                        vector.Z = 0;
                        vector.W = gravity;

                        // Lifetime is in [mintime, maxtime) ticks; it is both stored in W and
                        // returned.
                        int time = mintime + Global.rnd.Next(maxtime - mintime);
                        rotationtime.Z = 0;
                        rotationtime.W = time;
                        return time;
                    };

                // Set before Init, so the burst size and longest lifetime are in place when it
                // runs.
                this.partcount = count;
                this.maxtime = maxtime;

                startrand = new Vector2(16, 16);
                Init(callback);
            }
        }
    }
}

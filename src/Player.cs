/*
 * Runs the player character: each Update turns held movement and jump input (or an automatic walk
 * toward a recording's target) into velocity, applies friction and gravity, moves through the map,
 * and handles landing, spikes, collectables, barriers, echoes and interactables. PostUpdate then
 * runs CheckAim, which chooses the held item (mirror, torch or gateway aiming), and builds the
 * head and the two two-segment arms around the body. Everything shares the six-entry info array,
 * the velocity in vector, the animation frame and the camera mapping playermapping, which follows
 * the player's position, angle and inverse scale and is carried through gates in MoveThroughGate.
 * Spike damage restores a snapshot from a 16-entry history that Update fills only while the player
 * stands safely on solid ground. Positions, sizes and speeds are treated as 16.16 fixed point,
 * where 1 << 16 is one unit.
 */
#region Using/Namespace Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
#endregion

namespace Gateways
{
    /// <summary>
    /// The body at index 2 (main) holds the position, size and collision. Indices 0/1 and 4/5 are
    /// the upper and lower segments of two arms, and index 3 is the head. These satellite parts are
    /// placed again on every PostUpdate.
    /// </summary>
    class Player : GameObject
    {
        /// <summary>
        /// Movement input adds ACCELLERATION * 3 = 1800 per update, but SLOW_DOWN is also taken off
        /// on every update, so the net gain is 600. Holding a direction settles at 20000 - 1200 =
        /// 18800, which takes about 32 updates from rest.
        /// </summary>
        const int MAX_SPEED = 20000;
        const int SLOW_DOWN = 1200;
        const int ACCELLERATION = 600;
        /// <summary>
        /// Added to vector.y on every update. Holding jump while rising takes 24 * 32 = 768 off it,
        /// halving it, so a longer press gives a higher jump.
        /// </summary>
        const int GRAVITY = 1536;
        const int TERMINAL_VELOCITY = 90000;
        /// <summary>
        /// WIDTH is 73728 (1.125 units) and HEIGHT is 172032 (2.625 units). The head uses WIDTH for
        /// both sides.
        /// </summary>
        const int WIDTH = 1024 * 72;
        const int HEIGHT = 2048 * 84;
        /// <summary>
        /// Indices into ContentStore.Player.body. Frames 0-15 are the run cycle. Frames 16-19 are
        /// rising, with 19 held while airborne. Frames 20-23 are landing, and 24 is idle.
        /// </summary>
        const int BODY_RUN = 0;
        const int BODY_RUN_END = 15;
        const int BODY_RUN_LENGTH = 16;
        const int BODY_JUMP = 16;
        const int BODY_JUMP_HOLD = 19;
        const int BODY_JUMP_END = 23;
        const int BODY_JUMP_LENGTH = 8;
        const int BODY_IDLE = 24;

        /// <summary>
        /// Length of each arm segment, so a two-segment arm reaches at most 2 * ARM_LEN = 57344.
        /// </summary>
        const int ARM_LEN = 28672;

        /// <summary>
        /// Position in unscaled screen pixels. RenderHUD multiplies it by Global.ScreenScaleF.
        /// </summary>
        public static Vector2 HEARTS_POS = new Vector2(128, 72);

        /// <summary>
        /// A fixed ring of 16 snapshots of all six parts, oldest at First. Update recycles the
        /// oldest node to Last while standing safely. Move restores First on a spike hit, which
        /// puts the player back where they stood about 16 safe updates earlier.
        /// </summary>
        LinkedList<ObjectInfo[]> lastpositions;
        /// <summary>
        /// Camera mapping that follows the player. Its scale is kept as the inverse of the body
        /// scale, so a smaller player is shown zoomed in.
        /// </summary>
        Map.Mapping playermapping;
        Torch torch;
        Mirror mirror;

        /// <summary>
        /// Only one item is active at a time. CheckAim switches between them, and a null item or
        /// torch position hides the other.
        /// </summary>
        ActiveItem activeitem;
        enum ActiveItem
        {
            None,
            Mirror,
            Torch
        }
        
        /// <summary>
        /// Global.ticker value when UseMirror was hit while the mirror was already active. CheckAim
        /// uses it to decide whether a second UseMirror event turns the mirror off.
        /// </summary>
        int mirrorpresstime;

        Dust dust;

        int frame;
        int framedelay;
        /// <summary>
        /// Decremented by LoseLife, refilled by MaxLives, and drawn as full hearts by RenderHUD.
        /// </summary>
        int lives;
        /// <summary>
        /// Countdown in updates during which LoseLife has no effect. While it is above zero, Update
        /// makes all parts flicker.
        /// </summary>
        int invulnerable;
        int gunframe;
        /// <summary>
        /// Counts gate crossings into the past minus crossings into the future. Placing a left gate
        /// resets it to zero.
        /// </summary>
        int backintime;
        /// <summary>
        /// Centre at the start of the current Update, before any movement.
        /// </summary>
        Vector prevcentre;
        /// <summary>
        /// Set once the player reaches the finishing region. From then on Update feeds a constant
        /// right press.
        /// </summary>
        bool complete;
        /// <summary>
        /// Set after a spike respawn so a still-held direction does nothing until both left and
        /// right have been released once.
        /// </summary>
        bool blockinput;

        /// <summary>
        /// aimangle and aimpos are cleared at the start of every CheckAim and set only while aiming
        /// a gateway. aimpos is set only while AimView is held as well.
        /// </summary>
        float? aimangle;
        Vector? aimpos;
        /// <summary>
        /// Candidate gates found by CheckAim for the two gate buttons. They are drawn by
        /// RenderOverGates, and stay null unless the aim line hit the map.
        /// </summary>
        Gate gateaimleft;
        Gate gateaimright;
        /// <summary>
        /// Aiming is entered by mouse movement or a deflected thumbstick. mouseaimcanceldelay
        /// counts updates down to dropping back to None.
        /// </summary>
        MouseAimView mouseaimview;
        Vector aimviewpos;
        int mouseaimcanceldelay;
        public Map.Mapping Mapping
        {
            get { return playermapping; }
        }

        bool FacingRight
        {
            get { return !info[main].fliphor; }
            set { info[main].fliphor = !value; }
        }

        public int TimeLoops
        {
            get { return backintime; }
        }

        public Vector PrevCentre
        {
            get { return prevcentre; }
        }

        /// <summary>
        /// -1 when no recording is being followed. Otherwise it is the id of the object whose
        /// recording plays; JumpSpeed reads that object as a HelpPoint for its jump boosts.
        /// </summary>
        int recordingid = -1;

        public Player(Torch torch, Mirror mirror)
        {
            // main = 2 makes the body the part that GameObject treats as the reference for
            // position, scale and collision.
            main = 2;
            info = new ObjectInfo[6];
            for (int i = 0; i < info.Length; i++)
            {
                info[i].Init();
            }
            info[0].up = Direction.Up;
            info[0].scale = 1 << 16;
            info[0].tex = ContentStore.Player.arms[0];

            info[1].up = Direction.Up;
            info[1].scale = 1 << 16;
            info[1].tex = ContentStore.Player.arms[1];

            info[2].up = Direction.Up;
            info[2].scale = 1 << 16;
            info[2].tex = ContentStore.Player.body[0];
            info[2].pos = new Vector(600 << 16, 460 << 16);
            info[2].size = new Vector(WIDTH, HEIGHT);

            info[3].up = Direction.Up;
            info[3].scale = 1 << 16;
            info[3].tex = ContentStore.Player.head[0];
            info[3].size = new Vector(WIDTH, WIDTH);

            info[4].up = Direction.Up;
            info[4].scale = 1 << 16;
            info[4].tex = ContentStore.Player.arms[0];

            info[5].up = Direction.Up;
            info[5].scale = 1 << 16;
            info[5].tex = ContentStore.Player.arms[1];

            // The camera starts on the body's centre at scale 1 with no rotation.
            playermapping = new Map.Mapping(Centre, 1 << 16, 0);

            flags |= Flags.CanCrossGates | Flags.IsPlayer;
            flags &= ~Flags.Unmovable;
            this.torch = torch;
            this.mirror = mirror;
            dust = new Dust();
            Init();

            // Arm segments rotate around this texture pixel, so the segments pivot at their joint
            // end.
            info[0].origin = new Microsoft.Xna.Framework.Vector2(8, 26);
            info[1].origin = new Microsoft.Xna.Framework.Vector2(8, 26);
            info[4].origin = new Microsoft.Xna.Framework.Vector2(8, 26);
            info[5].origin = new Microsoft.Xna.Framework.Vector2(8, 26);

            // All 16 history entries are filled with the starting state, so a spike hit before any
            // safe standing update restores the current position.
            lastpositions = new LinkedList<ObjectInfo[]>();
            for (int i = 0; i < 16; i++)
            {
                lastpositions.AddFirst(new ObjectInfo[info.Length]);
            }
            ResetStoredPositions();
        }

        /// <summary>
        /// Places the body so that pos becomes its bottom-centre, clears velocity, faces right, and
        /// rebuilds the camera with the inverse scale. For example, a scale of 0x8000 gives a view
        /// scale of 2.0.
        /// </summary>
        public void SetPos(Vector pos, int scale)
        {
            info[main].scale = scale;
            info[main].pos.x = pos.x - Size.x / 2;
            info[main].pos.y = pos.y - Size.y;
            vector = new Vector();
            FacingRight = true;
            int viewscale = Global.LongDivide(1 << 16, scale);
            playermapping = new Map.Mapping(TargetViewPos, viewscale, 0);

            // For any non-unit scale, both gates of the Scaling gateway are replaced with new
            // gates: an Up gate and a Down gate.
            if (scale != 1 << 16)
            {
                Gateway gateway = Gateway.list[(int)GateSelector.Type.Scaling];
                gateway.gates[0] = new Gate(0, 0, Direction.Up, 6);
                gateway.gates[1] = new Gate(0, 0, Direction.Down, 3);
            }
        }

        public override UpdateAction Update()
        {
            bool left = false;
            bool right = false;
            dust.Update();
            prevcentre = Centre;

            // During a paused playback the player walks itself to the bottom-centre of the
            // recording's object. dist estimates the stopping distance under SLOW_DOWN friction,
            // v² / (2 * 1200). At full speed 18800 that is about 147266, roughly 2.25 units, so
            // the walk releases the key early enough not to overshoot.
            if (recordingid != -1 && InputRecord.Paused)
            {
                GameObject obj = Objects.GetId(recordingid);
                Vector targetpos = obj.GetPos(new Vector(1 << 15, 1 << 16));
                int dist = vector.x * vector.x / 2400;
                if (Math.Abs(Centre.x - targetpos.x) > SLOW_DOWN)
                {
                    if (targetpos.x > Centre.x)
                    {
                        if (Centre.x + dist < targetpos.x)
                        {
                            right = true;
                        }
                    }
                    else
                    {
                        if (Centre.x - dist > targetpos.x)
                        {
                            left = true;
                        }
                    }
                }
                else if (Global.LongDivide(1 << 16, playermapping.Scale) == obj.Scale)
                {
                    SetPos(targetpos, obj.Scale);
                    activeitem = ActiveItem.None;
                    InputRecord.Paused = false;
                    Objects.Reset();
                    Platform.ResetPlatforms();
                }
            }
            else
            {
                if (complete)
                {
                    right = true;
                }
                else
                {
                    // Left is tested first, so holding both directions counts as left.
                    if (Input.ButtonHit(Input.Button.Left, true, false))
                    {
                        left = true;
                    }
                    else
                    {
                        if (Input.ButtonHit(Input.Button.Right, true, false))
                        {
                            right = true;
                        }
                    }                    
                    if (!left && !right)
                    {
                        blockinput = false;
                    }
                    else
                    {
                        if (blockinput)
                        {
                            left = right = false;
                        }
                    }                    
                }
            }
            // When playback ends, the followed recording is cleared and the greyscale effect that
            // goes with it is stopped.
            if (recordingid != -1 && !InputRecord.Playback)
            {
                recordingid = -1;
                Effect_Greyscale.Stop();
            }

            if (left)
            {
                if (vector.x > -MAX_SPEED)
                {
                    if ((vector.x -= (ACCELLERATION * 3)) < -MAX_SPEED)
                    {
                        vector.x = -MAX_SPEED;
                    }
                }
            }
            else if (right)
            {
                if (vector.x < MAX_SPEED)
                {
                    if ((vector.x += (ACCELLERATION * 3)) > MAX_SPEED)
                    {
                        vector.x = MAX_SPEED;
                    }
                }
            }
            // Friction is applied on every update, even while accelerating. The two checks clamp
            // at zero so it never reverses the direction of travel.
            if (vector.x > 0)
            {
                if ((vector.x -= SLOW_DOWN) < 0)
                {
                    vector.x = 0;
                }
            }
            if (vector.x < 0)
            {
                if ((vector.x += SLOW_DOWN) > 0)
                {
                    vector.x = 0;
                }
            }
            // Moving or jumping while in mouse aim mode starts a 40-update countdown, unless one
            // is already running. MouseAim drops the aim view when the countdown reaches zero.
            if (left || right || Input.ButtonHit(Input.Button.Jump, true, true))
            {
                if (mouseaimview == MouseAimView.Aiming)
                {
                    if (mouseaimcanceldelay == 0)
                    {
                        mouseaimcanceldelay = 40;
                    }
                }
            }
            if (Input.ButtonHit(Input.Button.Jump, true, true))
            {
                // OnSolid was set by the previous update's Move, so a jump is allowed only if the
                // player was standing when the last movement finished.
                if ((flags & Flags.OnSolid) != 0)
                {
                    frame = BODY_JUMP;
                    framedelay = 0;
                    vector.y = -JumpSpeed;
                    Global.soundman.PlaySound("Jump");
                    Global.soundman.PlaySound("Jump_Boing");
                }
            }

            int gravity = GRAVITY;
            if (vector.y < 0)
            {
                if (Input.ButtonHit(Input.Button.Jump, true, false))
                {
                    //holding jump and going up
                    gravity -= 24 * 32;
                }
            }
            if ((vector.y += gravity) > TERMINAL_VELOCITY)
            {
                vector.y = TERMINAL_VELOCITY;
            }

            // The body's tilt decays by a sixth per update. Below 0.001 radians it is snapped to
            // zero so it cannot shrink forever.
            info[main].angle -= info[main].angle / 6;
            if (Math.Abs(info[main].angle) < 0.001f)
            {
                info[main].angle = 0;
            }

            // Small spaces block the player only while the body scale is above half. Move clears
            // the flag straight after base.Move, so it holds for this move only.
            if (info[main].scale > 0x8000)
            {
                Global.Map.smallspacesolid = true;
            }

            // Move zeroes the velocity components that hit something, so the velocity before the
            // move is kept to judge how hard the landing was.
            Vector prevvel = vector;
            Direction hitDirn;
            Move(Global.Map, out hitDirn);
            if ((hitDirn & Direction.Down) != 0)
            {
                flags |= Flags.OnSolid;
            }
            else
            {
                flags &= ~Flags.OnSolid;
            }
            // Landing effects need a downward speed above 8192. Rumble also needs a speed above
            // 32768, and its strength is speed / 2^18, so landing at terminal velocity 90000
            // rumbles at about 0.34.
            if ((hitDirn & Direction.Down) != 0 && prevvel.y > 1 << 13)
            {
                Global.soundman.PlaySound("Land");
                dust.KickUp(GetPos(new Vector(1 << 15, 1 << 16)), Scale, Up);
                if (prevvel.y > 1 << 15)
                {
                    Input.SetRumble(prevvel.y / (float)(1 << 18), 10);
                }
            }
            CheckHitCollectable();
            CheckHitPastEcho();
            CheckHitBarrier();
            CheckInteract(Input.ButtonHit(Input.Button.Interact, true, true));

            {
                Vector playerpos = Objects.player.Pos;
                if (playerpos.MainX > 1070)
                {
                    if (playerpos.MainY < 320)
                    {
                        complete = true;
                    }
                }

                // Bit 4 of the countdown flips every 4 updates, so all six parts alternate between
                // visible and transparent in blocks of 4 updates.
                if (invulnerable > 0)
                {
                    invulnerable--;
                    for (int i = 0; i < info.Length; i++)
                    {
                        if ((invulnerable & 4) == 0)
                        {
                            info[i].color = Color.White;
                        }
                        else
                        {
                            info[i].color = Color.Transparent;
                        }
                    }
                }

                // The camera turns with the player's orientation and with the body's tilt that is
                // still easing out.
                playermapping.Angle = -Global.AngleFromDirn(Up) - info[main].angle;

                int viewscale = Global.LongDivide(1 << 16, info[main].scale);
                // The camera scale eases toward the inverse of the body scale instead of jumping
                // to it.
                playermapping.TendScaleTowards(viewscale);

                Global.soundman.SetEarPos(Centre);

                UpdateFrame();    
                // Body and head origins move down by BouncePos pixels, so both bob with the run
                // cycle.
                info[2].origin = info[2].tex.Centre + new Microsoft.Xna.Framework.Vector2(0, 6 + BouncePos);
                info[3].origin = info[3].tex.Centre + new Microsoft.Xna.Framework.Vector2(0, 6 + BouncePos);
            
                // A snapshot is taken only when standing on solid ground, outside spikes and off
                // platforms, so a respawn never lands on a moving or harmful spot. The oldest node
                // is reused, so the list stays at 16 entries without allocating.
                if ((flags & Flags.OnSolid) != 0 &&
                    !Global.Map.InSpikes(info[main].pos, Size) &&
                    !OnPlatform)
                {
                    LinkedListNode<ObjectInfo[]> lli = lastpositions.First;
                    lastpositions.RemoveFirst();
                    for (int i = 0; i < info.Length; i++)
                    {
                        lli.Value[i] = info[i];
                    }
                    lastpositions.AddLast(lli);
                }

                // Runs after the snapshot, so orientation or scale being eased back this update
                // shows up in the next snapshot.
                CheckGates();

                // Marks the save game's fog cell at the player's centre as visited.
                GameProgress.SaveGame.fog[Centre.MainX, Centre.MainY] = true;

                return base.Update();
            }
        }

        /// <summary>
        /// Wraps the base move. It clears the small-space flag, stops velocity on any axis that hit
        /// something, and handles spike damage.
        /// </summary>
        protected override Map.CollideType Move(Map map, out Direction hitdirn)
        {
            Map.CollideType ctype = base.Move(map, out hitdirn);
            Global.Map.smallspacesolid = false;

            if ((hitdirn & Direction.Left) != 0 ||
                (hitdirn & Direction.Right) != 0)
            {
                vector.x = 0;
            }
            if ((hitdirn & Direction.Up) != 0 ||
                (hitdirn & Direction.Down) != 0)
            {
                vector.y = 0;
            }

            // LoseLife returns false while invulnerable, so spikes hurt at most once per 20
            // updates. invulnerable is set even on the last life; the restore only happens while
            // lives remain.
            if (map.InSpikes(info[main].pos, Size) &&
                LoseLife())
            {
                invulnerable = 20;
                if (lives > 0)
                {
                    for (int i = 0; i < info.Length; i++)
                    {
                        // Restores all six parts from the oldest snapshot. Resetting the history
                        // afterwards makes a second hit return to this same spot instead of
                        // further back.
                        info[i] = lastpositions.First.Value[i];
                    }
                    vector = Vector.Zero;
                    blockinput = true;
                    ResetStoredPositions();
                }
            }

            return ctype;
        }

        public override void SetLight(Map.Mapping mapping, int time)
        {
            // The glow is only added when lighting the present time. At unit scale its size is
            // (73728 + 172032) / 81920 = 3.0. The torch's light is passed on for every time.
            if (time == Global.gametime)
            {
                float size = (Size.x + Size.y) / 81920f;
                Effect_Lighting.AddCircleLight(mapping, Centre, size, new Color(0.1f, 0.2f, 0.3f));
            }
            torch.SetLight(mapping, time);
        }

        /// <summary>
        /// Uses the save game's jump boosts, or the boosts stored on the recording's HelpPoint
        /// while a recording is followed. Zero boosts give 23500, one gives 27500, and two or more
        /// give 31000.
        /// </summary>
        int JumpSpeed
        {
            get
            {
                int jumpboosts = GameProgress.SaveGame.JumpBoosts;
                if (recordingid != -1)
                {
                    HelpPoint hp = Objects.GetId(recordingid) as HelpPoint;
                    jumpboosts = hp.jumpboosts;
                }
                if (jumpboosts == 0)
                {
                    return 23500;
                }
                else
                {
                    if (jumpboosts == 1)
                    {
                        return 27500;
                    }
                    else
                    {
                        return 31000;
                    }
                }
            }
        }

        void CheckHitCollectable()
        {
            // Collected is called on every update that the body overlaps a collectable, with the
            // current game time.
            for (LinkedListNode<Collectable> lli = Objects.collectables.First; lli != null; lli = lli.Next)
            {
                if (lli.Value.Hit(info[main].pos, Size))
                {
                    lli.Value.Collected(Global.gametime);
                }
            }
        }

        public void MaxLives()
        {
            lives = GameProgress.SaveGame.MaxHearts;
        }

        /// <summary>
        /// A head jump always sets an upward bounce of 28000, even when the orientations differ and
        /// the contact is then treated as a normal hit.
        /// </summary>
        public void HitEnemy(Enemy enemy, bool headjump)
        {
            if (headjump)
            {
                vector.y = -28000;
            }
            if (Up != enemy.Up)
            {
                headjump = false;
            }
            if (headjump)
            {
                // A head jump damages the enemy only if the enemy is not larger than the player.
                if (enemy.Scale <= info[main].scale)
                {
                    enemy.LoseLife();
                }
                Input.SetRumble(0.5f, 20);
                Global.soundman.PlaySound("Jump_Boing");
            }
            else
            {
                if (LoseLife())
                {
                    invulnerable = 60;
                }
                Global.soundman.PlaySound("Body_Impact");
                // Knockback keeps the current velocity but pushes at least 30000 away from the
                // enemy on each axis where the centres differ. It is then scaled by body size, so
                // at half scale (0x8000) the 30000 becomes 15000.
                Vector knockback = ActualVector;
                if (Centre.x < enemy.Centre.x && knockback.x > -30000)
                {
                    knockback.x = -30000;
                }
                if (Centre.x > enemy.Centre.x && knockback.x < 30000)
                {
                    knockback.x = 30000;
                }
                if (Centre.y < enemy.Centre.y && knockback.y > -30000)
                {
                    knockback.y = -30000;
                }
                if (Centre.y > enemy.Centre.y && knockback.y < 30000)
                {
                    knockback.y = 30000;
                }
                knockback = knockback.LongMultiply(info[main].scale);
                ActualVector = knockback;
            }
        }

        /// <summary>
        /// Touching any past echo at the current game time cancels gateway 2. The whole check is
        /// skipped once the TimeSuit is collected or when there are no echoes.
        /// </summary>
        void CheckHitPastEcho()
        {
            if (pastechoes == null)
            {
                return;
            }
            if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.TimeSuit))
            {
                return;
            }
            for (int i = 0; i < pastechoes[main].Count; i++)
            {
                bool gotecho = pastechoes[main][i].GetAtTime(Global.gametime, ref echo, (i == pastechoes[0].Count - 1));
                if (gotecho)
                {
                    if (Hit(echo.pos, echo.Size()))
                    {
                        GateSelector.CancelGateway(2);
                    }
                }
            }
        }

        /// <summary>
        /// Touching a barrier cancels every gate. The close sound plays only if one of the first
        /// four gateways had a gate placed and no paradox effect is running. Resetting the history
        /// means a later spike respawn cannot go back past the barrier.
        /// </summary>
        void CheckHitBarrier()
        {
            for (LinkedListNode<GameObject> lli = Objects.barriers.First; lli != null; lli = lli.Next)
            {
                if (lli.Value.Hit(info[main].pos, Size))
                {
                    if (Gateway.list[0].GatePlaced || Gateway.list[1].GatePlaced || Gateway.list[2].GatePlaced || Gateway.list[3].GatePlaced)
                    {
                        if (!Effect_Paradox.Active)
                        {
                            Global.soundman.PlaySound("Gateway_Close");
                        }
                    }
                    GateSelector.CancelAllGates(false);
                    ResetStoredPositions();
                }
            }
        }

        /// <summary>
        /// interacting is the Interact button press for this update. Every overlapping interactable
        /// is asked to act, and a Heal result refills all hearts.
        /// </summary>
        void CheckInteract(bool interacting)
        {
            for (LinkedListNode<Interactable> lli = Objects.interactables.First; lli != null; lli = lli.Next)
            {
                if (lli.Value.Hit(info[main].pos, Size))
                {
                    Interactable.Action action = lli.Value.Interact(interacting);
                    if (action == Interactable.Action.Heal)
                    {
                        MaxLives();
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites every history entry with the current state of all six parts.
        /// </summary>
        void ResetStoredPositions()
        {
            for (LinkedListNode<ObjectInfo[]> lli = lastpositions.First; lli != null; lli = lli.Next)
            {
                for (int i = 0; i < info.Length; i++)
                {
                    lli.Value[i] = info[i];
                }
            }
        }

        /// <summary>
        /// Returns false with no effect while invulnerable. Otherwise it removes a life and returns
        /// true, and it flashes scan lines only if lives remain. The caller sets the
        /// invulnerability period.
        /// </summary>
        bool LoseLife()
        {
            if (invulnerable > 0)
            {
                return false;
            }
            Input.SetRumble(0.5f, 20);
            Global.soundman.PlaySound("Hit");
            lives--;
            if (lives > 0)
            {
                Effect_ScanLines.Flash();
            }

            return true;
        }

        public bool Dead
        {
            get { return lives <= 0; }
        }

        public bool Complete
        {
            get { return complete; }
        }

        public void PlayRecording(int id)
        {
            recordingid = id;
        }

        /// <summary>
        /// Facing follows the sign of the horizontal speed and is left unchanged at zero. Landing
        /// frames 20-23 advance every 3 updates and then become idle, which falls through to the
        /// general rules on that same update. Rising frames advance every 4 updates while airborne
        /// and stop at 19. Touching ground while in a rising frame jumps to landing frame 20.
        /// </summary>
        void UpdateFrame()
        {
            if (vector.x > 0)
            {
                info[main].fliphor = false;
            }
            if (vector.x < 0)
            {
                info[main].fliphor = true;
            }
            if (frame > BODY_JUMP_HOLD && frame <= BODY_JUMP_END)
            {
                if (++framedelay == 3)
                {
                    framedelay = 0;

                    if (frame++ == BODY_JUMP_END)
                    {
                        frame = BODY_IDLE;
                    }
                }
                if (frame != BODY_IDLE)
                {
                    return;
                }
            }
            else
            {
                if (frame >= BODY_JUMP && frame <= BODY_JUMP_HOLD)
                {
                    if ((flags & Flags.OnSolid) == 0)
                    {
                        if (++framedelay == 4)
                        {
                            framedelay = 0;
                            if (frame < BODY_JUMP_HOLD)
                            {
                                frame++;
                                return;
                            }
                        }
                    }
                    else
                    {
                        frame = BODY_JUMP_END - 3;
                        framedelay = 0;
                    }
                    return;
                }
            }
            // Falling without having jumped, for example off a ledge, shows the held jump frame.
            if ((flags & Flags.OnSolid) == 0)
            {
                frame = BODY_JUMP_HOLD;
                return;
            }
            if (vector.x == 0 && vector.y == 0)
            {
                frame = BODY_IDLE;
                return;
            }
            if (frame < BODY_RUN || frame > BODY_RUN_END)
            {
                frame = BODY_RUN;
            }
            // framedelay is drained by the horizontal speed, and each 32768 drained advances one
            // run frame. At 18800 that is a frame every 1.74 updates, or a full 16-frame cycle in
            // about 28 updates.
            framedelay -= Math.Abs(vector.x);
            while (framedelay < 0)
            {
                framedelay += 1 << 15;
                if (frame++ == BODY_RUN_END)
                {
                    frame = BODY_RUN;
                }
            }
        }

        /// <summary>
        /// Runs from PostUpdate. It first clears every aim output and hides both the torch and the
        /// mirror; only the active item is placed again below.
        /// </summary>
        void CheckAim()
        {
            aimangle = null;
            aimpos = null;
            gateaimleft = null;
            gateaimright = null;

            torch.SetPos(null, 0, info[main].scale);
            mirror.SetPos(null, 0, info[main].scale);

            if (activeitem == ActiveItem.Mirror)
            {
                if (Input.ButtonHit(Input.Button.UseMirror, true, true))
                {
                    mirrorpresstime = Global.ticker;
                }
            }

            if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Mirror))
            {
                // A second UseMirror event turns the mirror off only if it comes less than 30
                // ticks after the press recorded above. Switching from the torch plays its off
                // sound.
                if (Input.ButtonHit(Input.Button.UseMirror, false, true))
                {
                    if (activeitem == ActiveItem.Torch)
                    {
                        Global.soundman.PlaySound("Torch_Off");
                    }
                    if (activeitem != ActiveItem.Mirror)
                    {                        
                        activeitem = ActiveItem.Mirror;
                    }
                    else
                    {
                        if (Global.ticker < mirrorpresstime + 30)
                        {
                            activeitem = ActiveItem.None;
                        }
                    }
                }
            }

            if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Torch))
            {
                if (Input.ButtonHit(Input.Button.UseTorch, false, true))
                {
                    if (activeitem != ActiveItem.Torch)
                    {
                        activeitem = ActiveItem.Torch;
                        Global.soundman.PlaySound("Torch_On");
                    }
                    else
                    {
                        activeitem = ActiveItem.None;
                        Global.soundman.PlaySound("Torch_Off");
                    }
                }
            }

            // A deflected stick enters aim mode with a countdown of 1. When the stick is released,
            // the next MouseAim call counts that down to zero and leaves aim mode, unless the
            // mouse has moved.
            Microsoft.Xna.Framework.Vector2 stickaim = Input.Thumbstick(false);
            if (stickaim != Microsoft.Xna.Framework.Vector2.Zero)
            {
                mouseaimview = MouseAimView.Aiming;
                mouseaimcanceldelay = 1;
            }
            else
            {
                stickaim = MouseAim();
            }
            // Turns the stick direction into a world angle by adding the player's orientation.
            float angle = Global.VectorToAngle(stickaim) + Global.AngleFromDirn(Up);
            if (activeitem == ActiveItem.Mirror)
            {
                if ((flags & Flags.OnSolid) == 0)
                {                    
                    //if in air, don't show and just roll with it
                }
                else
                {
                    // With the stick near centre, the aim defaults to a right angle from the body
                    // toward the facing side.
                    if (Global.VectorToDist(stickaim) < 0.5f)
                    {
                        if (FacingRight)
                        {
                            angle = ActualAngle + (float)(Math.PI / 2);
                        }
                        else
                        {
                            angle = ActualAngle - (float)(Math.PI / 2);
                        }
                    }
                    if (FacingRight)
                    {
                        angle -= (float)(Math.PI / 4);
                    }
                    else
                    {
                        angle += (float)(Math.PI / 4);
                    }

                    Vector mainpos;
                    if (FacingRight)
                    {
                        // The mirror sits ahead of and above the centre, at (±40960, -20480) in
                        // body space. That is mirrored with facing and rotated with the body.
                        mainpos = GetSatellitePt(Centre, new Vector((int)(1.25f * (1 << 15)), (int)(-0.625f * (1 << 15))));
                    }
                    else
                    {
                        mainpos = GetSatellitePt(Centre, new Vector((int)(-1.25f * (1 << 15)), (int)(-0.625f * (1 << 15))));
                    }
        
                    // Rounds each coordinate to the nearest half unit by adding a quarter and
                    // truncating. For example, 1.75 units (114688) plus 16384 shifts to 4, which
                    // gives 2.0 units.
                    mainpos.x = ((mainpos.x + (1 << 14)) >> 15) << 15;
                    mainpos.y = ((mainpos.y + (1 << 14)) >> 15) << 15;

                    // Unless UseMirror is held, the angle snaps to the nearest multiple of π/16 by
                    // adding π/32 away from zero and truncating. For example, 0.25 becomes 0.348,
                    // times 16/π is 1.77, which truncates to 1, giving 0.196.
                    if (!Input.ButtonHit(Input.Button.UseMirror, true, false))
                    {
                        if (angle > 0)
                        {
                            angle += (float)(Math.PI / 32);
                        }
                        else
                        {
                            angle -= (float)(Math.PI / 32);
                        }
                        angle = ((int)(angle * 16 / (float)Math.PI)) * (float)Math.PI / 16;
                    }
                    mirror.SetPos(mainpos, angle, info[main].scale);
                    // Holding AimView pans the camera toward the laser that is hitting the mirror,
                    // if there is one.
                    if (Input.ButtonHit(Input.Button.AimView, true, false))
                    {
                        Laser hitby = mirror.HitBy;
                        if (hitby != null)
                        {
                            playermapping.TendCentreTowards(hitby.ShowPos, (int)(0.25f * (1 << 14)));
                        }
                    }                  
                }
            }
            else
            {
                if (activeitem == ActiveItem.Torch)
                {
                    if (Global.VectorToDist(stickaim) < 0.5f)
                    {
                        if (FacingRight)
                        {
                            angle = ActualAngle + (float)(Math.PI / 2);
                        }
                        else
                        {
                            angle = ActualAngle - (float)(Math.PI / 2);
                        }
                    }
                    // The torch is placed one WIDTH along the aim angle from the shoulder, with
                    // the offset worked out in body space before being rotated into the world.
                    Vector offset = GetShoulderPos();
                    offset += Global.AngleDistToVector(angle - ActualAngle, WIDTH);
                    Vector torchpos = GetSatellitePt(Centre, offset);
                    torch.SetPos(torchpos, angle, info[main].scale);
                    if (Global.VectorToDist(stickaim) >= 0.5f)
                    {
                        if (Input.ButtonHit(Input.Button.AimView, true, false))
                        {
                            // The pan target is 24 units ahead along the aim, scaled by body size.
                            // It applies only when the stick is actually deflected.
                            int aimdist = Global.LongMultiply(24 << 16, info[main].scale);
                            playermapping.TendCentreTowards(Centre + Global.AngleDistToVector(angle, aimdist), (int)(0.5f * (1 << 14)));
                        }
                    }                    
                }
                else
                {
                    if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
                    {
                        // Without a real stick or mouse direction there is no gate aim, and
                        // aimangle stays null, so PostUpdate swings both arms.
                        if (Global.VectorToDist(stickaim) < 0.5f)
                        {
                            return;
                        }
                        Vector linepoint;
                        Direction facingdirn;
                        Vector actualpos = GetSatellitePt(Centre, GetShoulderPos());
                        // Traces from the shoulder along the aim. A non-null object means the line
                        // hit an object rather than the map, and then no gate candidates are made.
                        GameObject gatephysobject = Objects.LineOfSight(actualpos, angle, Global.gametime, out linepoint, out facingdirn);
                        Direction anti = Global.RotateLeft(facingdirn);
                        aimangle = Microsoft.Xna.Framework.MathHelper.WrapAngle(angle);
                        if (Input.ButtonHit(Input.Button.AimView, true, false))
                        {
                            // When Input.keysused is set outside playback, aimviewpos only updates
                            // on the update AimView is first hit, so the view holds still while
                            // the mouse keeps moving.
                            if (!Input.keysused || InputRecord.Playback || Input.ButtonHit(Input.Button.AimView, true, true))
                            {
                                aimviewpos = linepoint;
                            }
                            aimpos = linepoint;
                            playermapping.TendCentreTowards(aimviewpos, (int)(0.25f * (1 << 14)));
                        }
                        if (gatephysobject == null)
                        {
                            if (anti == Direction.Up)
                            {
                                linepoint.y += (1 << 16) - 1;
                            }
                            if (anti == Direction.Left)
                            {
                                linepoint.x += (1 << 16) - 1;
                            }
                            int lgate;
                            int rgate;
                            // The Scaling gateway uses different values for its two gates (3 and
                            // 6, the same values SetPos uses). Every other gateway uses 4 for
                            // both.
                            if (GateSelector.Selected == (int)GateSelector.Type.Scaling)
                            {
                                lgate = 3;
                                rgate = 6;
                            }
                            else
                            {
                                lgate = 4;
                                rgate = 4;
                            }
                            gateaimleft = GatewayChecker.GetGateAim(linepoint, anti, lgate, 0);
                            gateaimright = GatewayChecker.GetGateAim(linepoint, anti, rgate, 1);
                            if (Input.ButtonHit(Input.Button.GateLeft, true, true))
                            {
                                // A gate is placed only if a candidate exists and the map reports
                                // its position as Valid. Placing the left gate also resets the
                                // past-crossing counter.
                                if (gateaimleft != null && Global.Map.ValidGatePosition(gateaimleft) == Map.ValidGatePosFlags.Valid)
                                {
                                    backintime = 0;
                                    Gateway.list[GateSelector.Selected].SetGate(gateaimleft, 0);
                                    GatewayChecker.GatewayPlaced((GateSelector.Type)GateSelector.Selected, 0);
                                    Global.soundman.PlaySound("Gateway_Open");
                                }
                                else
                                {
                                    Global.soundman.PlaySound("Gateway_Unable");
                                }
                            }
                            if (Input.ButtonHit(Input.Button.GateRight, true, true))
                            {
                                if (gateaimright != null && Global.Map.ValidGatePosition(gateaimright) == Map.ValidGatePosFlags.Valid)
                                {
                                    Gateway.list[GateSelector.Selected].SetGate(gateaimright, 1);
                                    GatewayChecker.GatewayPlaced((GateSelector.Type)GateSelector.Selected, 1);
                                    Global.soundman.PlaySound("Gateway_Open");
                                }
                                else
                                {
                                    Global.soundman.PlaySound("Gateway_Unable");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mouse movement enters aim mode and cancels any pending countdown. Otherwise a running
        /// countdown drops back to None when it reaches zero.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 MouseAim()
        {
            if (Input.MouseDiff != Microsoft.Xna.Framework.Vector2.Zero)
            {
                mouseaimcanceldelay = 0;
                mouseaimview = MouseAimView.Aiming;
            }
            if (mouseaimcanceldelay > 0)
            {
                if (--mouseaimcanceldelay == 0)
                {
                    mouseaimview = MouseAimView.None;  
                }
            }

            switch (mouseaimview)
            {
                case MouseAimView.None :
                    {
                        return Microsoft.Xna.Framework.Vector2.Zero;
                    }
                case MouseAimView.Aiming :
                    {
                        Vector offset = GetShoulderPos();
                        Vector mouseaimpos = GetSatellitePt(Centre, offset);
                        // The aim vector runs from the shoulder's screen position to the mouse
                        // pointer. With the mirror it runs from a fixed point 64 pixels below
                        // screen centre. Y is negated because screen Y grows downward.
                        Microsoft.Xna.Framework.Vector2 screenaimpos = playermapping.MapToScreen(mouseaimpos, false);
                        if (activeitem == ActiveItem.Mirror)
                        {
                            screenaimpos = new Microsoft.Xna.Framework.Vector2(Global.screenWidth / 2f, Global.screenHeight / 2f + 64);
                        }
                        Microsoft.Xna.Framework.Vector2 direction = Input.MousePos - screenaimpos;
                        return new Microsoft.Xna.Framework.Vector2(direction.X, -direction.Y);
                    }
            }
            return Microsoft.Xna.Framework.Vector2.Zero;
        }

        /// <summary>
        /// Once the Rotating gateway is no longer valid, the player is put upright again around the
        /// same centre. The rotation is added to the tilt so Update eases it out visually. Once the
        /// Scaling gateway is no longer valid, the scale steps back toward 1.
        /// </summary>
        void CheckGates()
        {
            if (!Gateway.list[(int)GateSelector.Type.Rotating].Valid)
            {
                if (info[main].up != Direction.Up)
                {
                    Vector oldcentre = Centre;
                    // Velocity is rotated into the upright frame so the motion in the world
                    // carries on unchanged.
                    vector.Rotate(Global.DirnAsValue(Up));
                    info[main].angle += Global.AngleFromDirn(Up);
                    info[main].up = Direction.Up;
                    info[main].pos = oldcentre - Size / 2;
                    Global.Map.MoveAwayFromWall(ref info[main].pos, Size, false);
                }
            }
            if (!Gateway.list[(int)GateSelector.Type.Scaling].Valid)
            {
                if (info[main].scale != 1 << 16)
                {
                    int newscale;
                    if (info[main].scale < (1 << 16))
                    {
                        // Each update multiplies or divides by 67584 / 65536 = 1.03125 and clamps
                        // at 1. From half scale that takes about 23 updates.
                        newscale = Global.LongMultiply(info[main].scale, 67584);
                        if (newscale > 1 << 16)
                        {
                            newscale = 1 << 16;
                        }
                    }
                    else
                    {
                        newscale = Global.LongDivide(info[main].scale, 67584);
                        if (newscale < 1 << 16)
                        {
                            newscale = 1 << 16;
                        }
                    }
                    ChangeSize(newscale);
                }
            }            
        }

        /// <summary>
        /// The camera target sits 2 units above the centre in the player's own up direction, scaled
        /// by body size.
        /// </summary>
        Vector TargetViewPos
        {
            get
            {
                Vector viewpos = Centre;
                Vector viewoffset = new Vector(0, -Global.LongMultiply(2 << 16, info[main].scale));
                viewoffset.Rotate(Global.DirnAsValue(info[main].up));
                viewpos += viewoffset;
                return viewpos;
            }
        }

        /// <summary>
        /// Refuses inside small spaces, and accepts straight away when not shrunk. Otherwise it
        /// tries a real ChangeSize to full scale and then restores the position and scale, using
        /// ChangeSize's answer about whether there was room.
        /// </summary>
        public bool CanReturnToNormalSize()
        {
            if (Global.Map.InSmallSpace(Pos, Size))
            {
                return false;
            }

            if (info[main].scale >= 1 << 16)
            {
                return true;
            }
            
            Vector pos = info[main].pos;
            int scale = info[main].scale;
            bool res = ChangeSize(1 << 16);
            info[main].pos = pos;
            info[main].scale = scale;

            return res;
        }

        /// <summary>
        /// Works out the upright position around the same centre on a local copy. It fails only
        /// when MoveAwayFromWall reports true on both passes. The orientation is restored before
        /// returning.
        /// </summary>
        public bool CanReturnToNormalOrientation()
        {
            Direction origdirn = info[main].up;
            bool result = true;

            //simulate rotation - easy because player is a circle!
            Vector oldcentre = Centre;
            info[main].up = Direction.Up;
            Vector newpos = oldcentre - Size / 2;

            if (Global.Map.MoveAwayFromWall(ref newpos, Size, false))
            {
                if (Global.Map.MoveAwayFromWall(ref newpos, Size, false))
                {
                    result = false;
                }
            }

            info[main].up = origdirn;
            return result;
        }

        /// <summary>
        /// Finds the new size by briefly setting the new scale. It then makes two moves with gate
        /// crossing turned off: first +half the size change, then -the whole change. That grows or
        /// shrinks the body around its centre, and collisions are checked in both directions. It
        /// fails if both sides of an axis hit something, but the new scale is kept either way.
        /// </summary>
        bool ChangeSize(int newscale)
        {
            Vector oldvel = vector;
            Vector oldSize = Size;
            int oldscale = info[main].scale;
            info[main].scale = newscale;
            Vector newSize = Size;
            info[main].scale = oldscale;

            flags &= ~Flags.CanCrossGates;
            ActualVector = (newSize - oldSize) / 2;
            Direction hitdirn1;
            Move(Global.Map, out hitdirn1);
            ActualVector = (newSize - oldSize) * -1;
            Direction hitdirn2;
            Move(Global.Map, out hitdirn2);
            flags |= Flags.CanCrossGates;
            info[main].scale = newscale;
            // Both nudge moves went through vector, so the velocity from before the size change is
            // put back.
            vector = oldvel;

            Direction hitdirn = hitdirn1 | hitdirn2;

            if ((hitdirn & Direction.Left) != 0 && (hitdirn & Direction.Right) != 0)
            {
                return false;
            }
            if ((hitdirn & Direction.Up) != 0 && (hitdirn & Direction.Down) != 0)
            {
                return false;
            }
            return true;
        }

        public override void PostUpdate()
        {
            CheckAim();
            // The camera eases back to its normal target unless AimView is held with something to
            // look at: a gate aim point or a laser on the mirror.
            if (!aimpos.HasValue && mirror.HitBy == null || !Input.ButtonHit(Input.Button.AimView, true, false))
            {
                playermapping.TendCentreTowards(TargetViewPos, (int)(0.375f * (1 << 15)));
            }

            info[main].tex = ContentStore.Player.body[frame];

            // The head turns toward the gate aim or the torch. The angle is made relative to
            // orientation, mirrored for facing, shifted by -π/2 + π/12, wrapped into [0, 2π), and
            // cut into 12 sectors of π/6. For example, π/2 maps to π/12, which is frame 0.
            if (aimangle != null || torch.Angle != null)
            {
                float usedangle;
                if (aimangle != null)
                {
                    usedangle = aimangle.Value;
                }
                else
                {
                    usedangle = torch.Angle.Value;
                }
                usedangle -= Global.AngleFromDirn(Up);
                if (!FacingRight)
                {
                    usedangle = -usedangle;
                }            
                usedangle = usedangle - (float)Math.PI / 2 + (float)Math.PI / 12;
                while (usedangle < 0)
                {
                    usedangle += 2 * (float)Math.PI;
                }
                while (usedangle >= 2 * (float)Math.PI)
                {
                    usedangle -= 2 * (float)Math.PI;
                }
                int newframe = (int)(usedangle / ((float)Math.PI / 6));
                info[3].tex = ContentStore.Player.head[newframe];
            }
            else
            {
                info[3].tex = ContentStore.Player.head[0];
            }

            info[3].fliphor = !FacingRight;

            SetSatelliteObj(3, Vector.Zero, 0);
            // The swing angle swings by up to ±π/4 around 3π/4 over the run cycle. The 8 jump
            // frames cover half a sine cycle, because they are divided by 16. Any other frame
            // holds at π/2.
            float angle = 3 * (float)Math.PI / 4;
            float anglediff = (float)Math.PI / 4;
            if (frame >= BODY_RUN && frame <= BODY_RUN_END)
            {
                float proportion = frame / (float)BODY_RUN_LENGTH;
                angle -= anglediff * (float)Math.Sin(proportion * 2 * Math.PI);
            }
            else
            {
                if (frame >= BODY_JUMP && frame <= BODY_JUMP_END)
                {
                    float proportion = (frame - BODY_JUMP) / 16f;
                    angle -= anglediff * (float)Math.Sin((proportion) * 2 * Math.PI);
                }
                else
                {
                    angle -= anglediff;
                }
            }

            Vector? mirrorpos = mirror.GetPos();

            // The front and back arm pairs swap with facing.
            int useFront;
            int useBack;
            if (FacingRight)
            {
                useFront = 0;
                useBack = 4;
            }
            else
            {
                useFront = 4;
                useBack = 0;
            }

            // Both lower-arm textures are reset every frame, because the back lower arm may have
            // been swapped for a cannon.
            info[useFront + 1].tex = ContentStore.Player.arms[1];
            info[useBack + 1].tex = ContentStore.Player.arms[1];

            if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
            {
                // gunframe cycles through 0-31, and the cannon texture changes every 4 updates.
                // That gives 8 textures per gateway type, starting at Selected * 8.
                if (++gunframe == 32)
                {
                    gunframe = 0;
                }
                int gunnum = GateSelector.Selected * 8;
                info[useBack + 1].tex = ContentStore.Player.cannons[gunnum + gunframe / 4];
            }

            // The back arm (with the cannon) stretches toward the gate aim. The front arm holds
            // the torch out, reaches for the mirror with a bent elbow, or swings.
            if (aimangle != null)
            {
                SetOutstretchArm(aimangle.Value, useBack);
            }
            else
            {
                SetSwingArm(angle, useBack);
            }
            
            if (torch.Angle != null)
            {
                SetOutstretchArm(torch.Angle.Value, useFront);
            }
            else
            {
                if (mirrorpos != null)
                {
                    SetBendArm(GetShoulderPos(), GetLocalPt(mirrorpos.Value), !FacingRight, useFront);
                }
                else
                {
                    SetSwingArm(angle, useFront);
                }
            }

            base.PostUpdate();
        }

        /// <summary>
        /// Lays both segments in a straight line from the shoulder along the angle relative to the
        /// body.
        /// </summary>
        void SetOutstretchArm(float angle, int id)
        {
            Vector pt0 = GetShoulderPos();
            SetSatelliteObj(id, pt0, angle - ActualAngle);
            pt0 += Global.AngleDistToVector(angle - ActualAngle, ARM_LEN);
            SetSatelliteObj(id + 1, pt0, angle - ActualAngle);
        }

        /// <summary>
        /// The arm at index 4 uses 3π/2 - angle, which puts it in opposite phase to the other arm:
        /// 3π/4 - d becomes 3π/4 + d. Idle uses a fixed near-straight angle with a longer reach of
        /// 55000.
        /// </summary>
        void SetSwingArm(float angle, int id)
        {
            int armdist = 42000;
            if (id == 4)
            {
                angle = (float)(3 * Math.PI / 2) - angle;
            }

            if (frame == BODY_IDLE)
            {
                angle = (float)(Math.PI - 0.2);
                armdist = 55000;
            }
            if (info[main].fliphor)
            {
                angle = -angle;
            }

            Vector pt0 = GetShoulderPos();            
            Vector pt1 = pt0 + Global.AngleDistToVector(angle, armdist);
            SetBendArm(pt0, pt1, !FacingRight, id);
        }

        /// <summary>
        /// Two-segment reach with equal lengths. The upper segment is turned off the
        /// shoulder-to-target line by acos(d / 2L), and bend picks which side the elbow goes. The
        /// target distance is clamped to 2L so acos stays defined. A swing reach of 42000 gives an
        /// offset of about 0.75 radians; 55000 gives about 0.29.
        /// </summary>
        void SetBendArm(Vector p0, Vector p1, bool bend, int id)
        {
            float hypangle;
            float dist;

            hypangle = (p1 - p0).Angle();
            dist = (p1 - p0).Dist();
            if (dist > ARM_LEN * 2)
            {
                dist = ARM_LEN * 2;
            }

            if (bend)
            {
                hypangle -= (float)Math.Acos(dist / (ARM_LEN * 2));
            }
            else
            {
                hypangle += (float)Math.Acos(dist / (ARM_LEN * 2));
            }

            SetSatelliteObj(id, p0, hypangle);
            p0 += Global.AngleDistToVector(hypangle, ARM_LEN);
            // The lower segment points from the elbow to the target, so it lands on the target
            // whenever the target was within reach.
            SetSatelliteObj(id + 1, p0, (p1 - p0).Angle());
        }

        /// <summary>
        /// Body-space shoulder point, raised by 12 plus BouncePos steps of 2048 and set 12288
        /// behind the facing side. Facing right and not bouncing gives (-12288, -24576).
        /// </summary>
        Vector GetShoulderPos()
        {
            Vector offset = new Vector(0, (int)((-12 - BouncePos) * (1 << 11)));
            if (info[main].fliphor)
            {
                offset.x += 12 * (1 << 10);
            }
            else
            {
                offset.x -= 12 * (1 << 10);
            }
            return offset;
        }

        /// <summary>
        /// Gives 4 * |sin| over the run cycle, which makes two bounces per 16 frames, and 0 in any
        /// other frame.
        /// </summary>
        float BouncePos
        {
            get
            {
                float bounceres = 0;
                if (frame >= BODY_RUN && frame <= BODY_RUN_END)
                {
                    float proportion = (2 * (float)Math.PI) * frame / BODY_RUN_LENGTH;
                    bounceres = 4 * Math.Abs((float)Math.Sin(proportion));
                }
                return bounceres;
            }
        }

        protected override int MoveThroughGate(int gatewayid, int gateid, bool updateview)
        {
            Gateway gateway = Gateway.list[gatewayid];
            int dirnchange = base.MoveThroughGate(gatewayid, gateid, updateview);

            // The camera centre is carried through the gate, and its scale is set straight to the
            // new inverse scale instead of easing.
            if (updateview)
            {
                int scalediff;
                gateway.MoveThrough(ref playermapping.centre, gateid, out scalediff);
                playermapping.Scale = Global.LongDivide(1 << 16, info[main].scale);

                Direction entrydirn = gateway.gates[gateid].Dirn;
                Direction exitdirn = gateway.gates[1 - gateid].Dirn;
                // Leaving through a gate whose RotateLeft direction equals Up guarantees an upward
                // speed of at least 20000. Matching entry and exit gates facing up or facing down,
                // outside the Rotating gateway, force a horizontal speed of at least -20000 or at
                // least MAX_SPEED respectively.
                if (Global.RotateLeft(exitdirn) == Up)
                {
                    if (vector.y > -20000)
                    {
                        vector.y = -20000;
                    }
                }
                if (exitdirn == Up && entrydirn == Up && gatewayid != (int)GateSelector.Type.Rotating && vector.x > -20000)
                {
                    vector.x = -20000;
                }
                if (exitdirn == Global.Opposite(Up) && entrydirn == Global.Opposite(Up) && gatewayid != (int)GateSelector.Type.Rotating && vector.x < MAX_SPEED)
                {
                    vector.x = MAX_SPEED;
                }

                Input.SetRumble(0.1f, 10);
            }

            // A crossing back in time adds to backintime and one forward takes from it. The game
            // clock then shifts by the gate's time difference.
            int timediff = gateway.TimeDiff(gateid);
            if (timediff < 0)
            {
                backintime++;
            }
            if (timediff > 0)
            {
                backintime--;
            }

            Global.gametime += timediff;

            Global.soundman.PlaySound("Gateway_Through", Centre, info[main].scale);

            return dirnchange;
        }

        public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            // The aim marker is drawn only for the present time and only while AimView shows a
            // gate aim point. Its draw scale is the inverse of the body scale.
            if (Global.gametime == time && aimpos != null)
            {
                GameTex gtex = ContentStore.Player.target[0];
                gtex.Draw(batch, mapping.MapToScreen(aimpos.Value, false), Color.White, 0, gtex.Centre, (float)(1 << 16) / info[main].scale, SpriteEffects.None, 0);
            }

            base.Render(batch, mapping, time);
            dust.Render(batch, mapping, time);
        }

        public void RenderOverGates(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            if (Global.gametime == time)
            {
                RenderGateView(batch, mapping, gateaimleft, 0);
                RenderGateView(batch, mapping, gateaimright, 1);
            }
        }

        /// <summary>
        /// gate is only set after aimangle in the same CheckAim, so aimangle has a value here. The
        /// haze starts two arm lengths from the shoulder along the aim.
        /// </summary>
        void RenderGateView(SpriteBatch batch, Map.Mapping mapping, Gate gate, int gateid)
        {
            if (gate == null)
            {
                return;
            }

            Vector actualpos = GetShoulderPos();
            actualpos = actualpos + Global.AngleDistToVector(aimangle.Value - ActualAngle, ARM_LEN * 2);
            actualpos = GetSatellitePt(Centre, actualpos);
            AimViewHaze.RenderAim(mapping, gate, actualpos);

            Gateway.list[GateSelector.Selected].RenderGate(batch, mapping, gate, gateid);
            Gateway.list[GateSelector.Selected].RenderButton(batch, mapping, gate, gateid, false);
        }

        /// <summary>
        /// Draws MaxHearts hearts: the first `lives` are full and the rest are empty. While
        /// recording, the row bobs up and down by up to 32 pixels.
        /// </summary>
        public void RenderHUD(SpriteBatch batch)
        {
            Microsoft.Xna.Framework.Vector2 pos = HEARTS_POS * Global.ScreenScaleF;
            int heartsleft = lives;
            if (InputRecord.Recording)
            {
                pos.Y += 32 * (float)Math.Sin(Global.ticker * 0.05f);
            }
            for(int i = 0; i < GameProgress.SaveGame.MaxHearts; i++)
            {
                GameTex hearttex;
                if (heartsleft > 0)
                {
                    hearttex = ContentStore.HUD.hearts[0];
                }
                else
                {
                    hearttex = ContentStore.HUD.hearts[1];
                }
                hearttex.Draw(batch, pos, Color.White, 0, Microsoft.Xna.Framework.Vector2.Zero, Global.ScreenScaleF, SpriteEffects.None, 0);
                pos.X += hearttex.Width * Global.ScreenScaleF;
                heartsleft--;
            }

            if (InputRecord.Playback)
            {
                // During playback the play symbol alternates between its two textures every 32
                // ticks.
                GameTex playtex = ContentStore.HUD.playsymbol[(Global.ticker >> 5) & 1];
                Microsoft.Xna.Framework.Vector2 playpos = new Microsoft.Xna.Framework.Vector2(128 * Global.ScreenScaleF, Global.screenHeight - 192 * Global.ScreenScaleF);
                playtex.Draw(batch, playpos, Color.White, 0, Microsoft.Xna.Framework.Vector2.Zero, Global.ScreenScaleF, SpriteEffects.None, 0);
            }
        }

        enum MouseAimView
        {
            None,
            Aiming

        }
    }
}

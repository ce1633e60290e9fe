/*
 * Holds every game object of a level and decides which ones are live each frame. Load reads a
 * versioned binary file, builds all the lists and places each object in an inactive queue sorted
 * by next-check time; ReadGameProgress then applies saved progress, so it needs Load to have run
 * first. Each Update moves objects that have come near the player or an open gate into the active
 * lists, updates and post-updates them in a fixed type order, then sends distant objects back to
 * the queue, removes dead enemies and raises tutorials. The active lists also serve line-of-sight
 * queries and the render passes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
    static class Objects
    {
        /// <summary>
        /// Load(string) accepts only this value as the leading 32-bit version and throws on any
        /// other.
        /// </summary>
        const int OBJECTS_VERSION = 0;

        /// <summary>
        /// Replaced on each Load. ActiveDistance and the story and tutorial checks all measure
        /// against its position.
        /// </summary>
        public static Player player;

        /// <summary>
        /// Kept sorted by each type's rank in updateorder (see AddToList). NoUpdate objects are
        /// left out of it, so it can be shorter than renderlist.
        /// </summary>
        public static LinkedList<GameObject> updatelist;
        /// <summary>
        /// Holds every active object, sorted by renderorder rank. Deactivation walks this list, and
        /// its nodes are the ones moved to and from the inactive queue.
        /// </summary>
        public static LinkedList<GameObject> renderlist;
        /// <summary>
        /// Active objects whose Solid flag is set. LineOfSight tests these first and then the
        /// barriers.
        /// </summary>
        public static LinkedList<GameObject> solid;
        /// <summary>
        /// Like the lists below, this is a per-kind subset of the active objects, kept in step by
        /// AddToActive, RemoveFromActive and RemoveItem.
        /// </summary>
        public static LinkedList<Enemy> enemies;
        public static LinkedList<GameObject> barriers;
        public static LinkedList<PowerUp> powerups;
        public static LinkedList<GameObject> lights;
        public static LinkedList<Interactable> interactables;
        public static LinkedList<Collectable> collectables;

        /// <summary>
        /// Sorted ascending by InactiveCheckTime, so UpdateInactiveObjects only needs to look at
        /// the front to find objects that are due.
        /// </summary>
        static LinkedList<GameObject> inactive;
        /// <summary>
        /// Filled by UpdateAllInactiveObjects and drained 50 nodes per Update, so a full recheck is
        /// spread over several frames.
        /// </summary>
        static LinkedList<GameObject> checkalllist;

        /// <summary>
        /// Indexed by object Id with 2048 slots, so ids must lie in 0..2047. RemoveItem clears a
        /// slot here but leaves typelist alone, so GetType still reports the type of a removed
        /// object.
        /// </summary>
        static GameObject[] idlist;
        static ObjectType[] typelist;

        /// <summary>
        /// Objects whose ShowOnMap flag is set, in render order. It ignores active/inactive state
        /// and loses entries only through RemoveItem.
        /// </summary>
        static LinkedList<GameObject> map;

        /// <summary>
        /// A type's position in this array is its update rank, so earlier types update before later
        /// ones each frame. CreateInverseList indexes by enum value, so every type stored here must
        /// have an enum value below the array length.
        /// </summary>
        static ObjectType[] updateorder = new ObjectType[]
        {
            ObjectType.Vent, ObjectType.DryIce, ObjectType.Leak, ObjectType.Sparks,
            ObjectType.Machine, ObjectType.WallLight, ObjectType.StripLight, ObjectType.Projector,
            ObjectType.Monitor, ObjectType.Tutorial, ObjectType.HelpPointBox,
            ObjectType.Mirror, ObjectType.Player, ObjectType.Torch, ObjectType.PowerUp, ObjectType.Enemy,
            ObjectType.Laser, ObjectType.BlockSwitch, ObjectType.LaserSwitch,
            ObjectType.LightSwitchPuzzle, ObjectType.LightSwitch, ObjectType.TouchSwitch,
            ObjectType.Platform, ObjectType.Door, ObjectType.Barrier, ObjectType.SavePoint,
            ObjectType.HelpPoint, ObjectType.PermaGate, ObjectType.Orb, ObjectType.SwingingLight
        };

        /// <summary>
        /// A type's position is its render rank: within each render pass, earlier types are drawn
        /// before later ones.
        /// </summary>
        static ObjectType[] renderorder = new ObjectType[]
        {
            ObjectType.WallLight, ObjectType.StripLight, ObjectType.SwingingLight,
            ObjectType.LightSwitch, ObjectType.LightSwitchPuzzle, ObjectType.TouchSwitch,
            ObjectType.Projector, ObjectType.Monitor,
            ObjectType.Vent, ObjectType.Sparks, ObjectType.Machine, ObjectType.DryIce, ObjectType.SavePoint,
            ObjectType.HelpPoint, ObjectType.PermaGate, ObjectType.Barrier, ObjectType.Tutorial,
            ObjectType.Orb, ObjectType.Torch, ObjectType.Player, ObjectType.Mirror, ObjectType.PowerUp,
            ObjectType.Platform, ObjectType.Door, ObjectType.Enemy,
            ObjectType.BlockSwitch, ObjectType.LaserSwitch, ObjectType.Leak, ObjectType.Laser, ObjectType.HelpPointBox
        };

        /// <summary>
        /// Maps (int)ObjectType to its rank in updateorder. A type that is absent from the array
        /// but still in range keeps the default 0 and sorts as if it were first.
        /// </summary>
        static int[] invupdateorder;
        static int[] invrenderorder;

        /// <summary>
        /// -1 means the counts have not been captured yet. The first CheckTutorials call fills them
        /// before comparing, so items already owned do not fire the pickup tutorials.
        /// </summary>
        static int prevjumpboosts = -1;
        /// <summary>
        /// Counts from the end of the previous CheckTutorials call. A mismatch with the save means
        /// an item of that kind was found since then.
        /// </summary>
        static int prevhearts;
        static int prevechoes;
        static int prevtimeextends;

        /// <summary>
        /// Opens the file read-only and shared, checks the version, then hands the reader to the
        /// private overload. The finally block closes the reader and stream even if the version
        /// check or the parse throws.
        /// </summary>
        public static void Load(string filename)
        {
            System.IO.FileStream filestream = new System.IO.FileStream(filename, System.IO.FileMode.Open,
                System.IO.FileAccess.Read, System.IO.FileShare.Read);

            System.IO.BinaryReader reader = new System.IO.BinaryReader(filestream);
            try
            {
                // BinaryReader reads this as a little-endian 32-bit integer.
                int version = reader.ReadInt32();
                if (version != OBJECTS_VERSION)
                {
                    throw new Exception("Unknown file version");
                }

                Load(reader);
            }
            finally
            {
                reader.Close();
                filestream.Close();
            }
        }

        /// <summary>
        /// Rebuilds all object state from the reader. It creates fresh lists, adds the player,
        /// torch and mirror as active, and reads each record into the inactive queue and the id
        /// tables. It then adds the puzzle objects and lets every inactive Activated object find
        /// its activators.
        /// </summary>
        private static void Load(System.IO.BinaryReader reader)
        {
            int orbs = 0;
            int help = 0;
            int powerupcount = 0;
            int hearts = 0;
            int extraboosts = 0;
            int extraechoes = 0;
            int extratimes = 0;
            int enemycount = 0;

            // Every list is replaced, so nothing from a previously loaded level survives.
            updatelist = new LinkedList<GameObject>();
            renderlist = new LinkedList<GameObject>();
            solid = new LinkedList<GameObject>();
            enemies = new LinkedList<Enemy>();
            barriers = new LinkedList<GameObject>();
            powerups = new LinkedList<PowerUp>();
            lights = new LinkedList<GameObject>();
            interactables = new LinkedList<Interactable>();
            collectables = new LinkedList<Collectable>();

            inactive = new LinkedList<GameObject>();
            checkalllist = new LinkedList<GameObject>();

            // Ids read from the file index these arrays directly; an id of 2048 or more throws
            // IndexOutOfRangeException.
            idlist = new GameObject[2048];
            typelist = new ObjectType[2048];

            map = new LinkedList<GameObject>();

            // The rank tables must exist before the first AddToList call, which happens when the
            // player is added below.
            CreateInverseList(ref updateorder, ref invupdateorder);
            CreateInverseList(ref renderorder, ref invrenderorder);

            OrbSwoosh.Clear();

            // The torch and mirror are built here and given to the player. The same instances are
            // passed to the Laser and LightSwitch constructors below, so those objects refer to
            // them.
            Torch t = new Torch();
            Mirror m = new Mirror();

            player = new Player(t, m);
            player.Type = ObjectType.Player;
            t.Type = ObjectType.Torch;
            m.Type = ObjectType.Mirror;

            // These three skip the inactive queue and start active at once; AddToActive calls
            // Reset on each.
            AddToActive(new LinkedListNode<GameObject>(player));
            AddToActive(new LinkedListNode<GameObject>(t));
            AddToActive(new LinkedListNode<GameObject>(m));

            GameObject obj;

            // Record count. Each record is a 16-bit type code followed by data that the matching
            // constructor reads itself, so the constructors must consume exactly their own bytes.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ObjectType type = (ObjectType)reader.ReadInt16();

                // A type code with no branch below (for example Player or Tutorial) leaves obj
                // null. The obj.Type assignment then throws NullReferenceException and loading
                // stops.
                obj = null;

                if (type == ObjectType.BlockSwitch)
                    obj = new BlockSwitch(reader);
                if (type == ObjectType.LaserSwitch)
                    obj = new LaserSwitch(reader);
                if (type == ObjectType.Door)
                    obj = new Door(reader);
                if (type == ObjectType.Platform)
                    obj = new Platform(reader);
                if (type == ObjectType.Laser)
                    obj = new Laser(reader, m);
                if (type == ObjectType.Enemy)
                    obj = new Enemy(reader);
                if (type == ObjectType.Barrier)
                    obj = new Barrier(reader);
                if (type == ObjectType.PowerUp)
                    obj = new PowerUp(reader);
                if (type == ObjectType.WallLight)
                    obj = new WallLight(reader);
                if (type == ObjectType.StripLight)
                    obj = new StripLight(reader);
                if (type == ObjectType.LightSwitch)
                    obj = new LightSwitch(reader, t);
                if (type == ObjectType.SavePoint)
                    obj = new SavePoint(reader);
                if (type == ObjectType.HelpPoint)
                    obj = new HelpPoint(reader);
                if (type == ObjectType.Orb)
                    obj = new Orb(reader);
                if (type == ObjectType.Vent)
                    obj = new Vent(reader);
                if (type == ObjectType.DryIce)
                    obj = new DryIce(reader);
                if (type == ObjectType.Projector)
                    obj = new Projector(reader);
                if (type == ObjectType.Leak)
                    obj = new Leak(reader);
                if (type == ObjectType.Monitor)
                    obj = new Monitor(reader);
                if (type == ObjectType.TouchSwitch)
                    obj = new TouchSwitch(reader);
                if (type == ObjectType.SwingingLight)
                    obj = new SwingingLight(reader);
                if (type == ObjectType.Sparks)
                    obj = new Sparks(reader);
                if (type == ObjectType.Machine)
                    obj = new Machine(reader);
                if (type == ObjectType.PermaGate)
                    obj = new PermaGate(reader);

                if (type == ObjectType.Enemy)
                    enemycount++;

                if (type == ObjectType.Orb)
                    orbs++;

                if (type == ObjectType.PowerUp)
                {
                    PowerUp pu = (PowerUp)obj;
                    if (pu.poweruptype == PowerUp.PowerUpType.ExtraEcho)
                        extraechoes++;
                    if (pu.poweruptype == PowerUp.PowerUpType.ExtraTime)
                        extratimes++;
                    if (pu.poweruptype == PowerUp.PowerUpType.Heart)
                        hearts++;
                    if (pu.poweruptype == PowerUp.PowerUpType.JumpBoost)
                        extraboosts++;

                    powerupcount++;
                }

                if (type == ObjectType.HelpPoint)
                    help++;

                // The type comes from the record, not from the object, and it drives list ordering
                // and every type test in this class.
                obj.Type = type;

                // Loaded objects start inactive. They join the active lists only when
                // UpdateInactiveObjects rechecks them and finds them within range.
                AddToInactive(new LinkedListNode<GameObject>(obj));

                // Registered by Id so that GetId, the save data and ReadGameProgress can find
                // them.
                idlist[obj.Id] = obj;
                typelist[obj.Id] = type;

                // Child objects go into the queue as well but are not put in idlist or map, so
                // GetId cannot return them.
                List<GameObject> children = obj.GetChildObjects();
                if (children != null)
                {
                    for (int j = 0; j < children.Count; j++)
                    {
                        AddToInactive(new LinkedListNode<GameObject>(children[j]));
                    }
                }

                if (obj.ShowOnMap)
                    AddToList(ref map, ref invrenderorder, new LinkedListNode<GameObject>(obj));
            }

            // Runs after all records are registered, because it looks an object up by id.
            UpdateDemoState();

            CreatePuzzleObjects();

            // Only inactive nodes are visited, which at this point means the loaded objects, their
            // children and the puzzle objects. The player, torch and mirror are already active and
            // are skipped. The call happens once every record and puzzle object exists.
            for (LinkedListNode<GameObject> node = inactive.First; node != null; node = node.Next)
            {
                Activated act = node.Value as Activated;
                if (act != null)
                    act.FindActivators();
            }
        }

        /// <summary>
        /// Outside trial mode, removes the object with that fixed id everywhere. If the id is
        /// already gone, GetId returns null and RemoveItem throws on the null, so calling this
        /// twice after one Load fails.
        /// </summary>
        public static void UpdateDemoState()
        {
            if (!Global.IsTrialMode)
            {
                RemoveItem(GetId(1309));
            }
        }

        /// <summary>
        /// Inverts an order array into a rank table. For example, updateorder[12] is Player, so
        /// invupdateorder[(int)ObjectType.Player] becomes 12. The table length equals the array
        /// length, so any enum value at or above it throws here.
        /// </summary>
        private static void CreateInverseList(ref ObjectType[] list, ref int[] invlist)
        {
            invlist = new int[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                invlist[(int)list[i]] = i;
            }
        }

        /// <summary>
        /// Adds four LightSwitchPuzzle objects, numbered 0 to 3, that come from no file record.
        /// They start inactive and are not registered in idlist.
        /// </summary>
        private static void CreatePuzzleObjects()
        {
            LightSwitchPuzzle[] lsp = new LightSwitchPuzzle[4];
            for (int i = 0; i < lsp.Length; i++)
            {
                lsp[i] = new LightSwitchPuzzle(i);
                lsp[i].Type = ObjectType.LightSwitchPuzzle;
                AddToInactive(new LinkedListNode<GameObject>(lsp[i]));
            }
        }

        /// <summary>
        /// Applies the saved game to a freshly loaded level. It places the player at the save
        /// point, removes deleted objects, turns saved switches on, restores help points and opens
        /// perma-gates. Every saved id must still resolve to an object of the expected type: a
        /// missing one gives null and a wrong type makes the cast throw.
        /// </summary>
        public static void ReadGameProgress()
        {
            GameObject savepoint = GetId(GameProgress.SaveGame.SavePointId);
            // The player is placed at a fixed offset from the save point and given the save
            // point's Scale.
            Vector saveplayerpos = savepoint.GetPos(new Vector(0x8000, 0x10000));
            player.SetPos(saveplayerpos, savepoint.Scale);

            player.MaxLives();

            List<int> deleted = GameProgress.SaveGame.DeletedObjects;

            for (int i = 0; i < deleted.Count; i++)
            {
                RemoveItem(GetId(deleted[i]));
            }

            List<int> on = GameProgress.SaveGame.OnSwitches;
            for (int i = 0; i < on.Count; i++)
            {
                Activator swt = (Activator)GetId(on[i]);
                swt.AlwaysOn = true;
            }

            List<int> active = GameProgress.SaveGame.ActiveHelpPoints;
            for (int i = 0; i < active.Count; i++)
            {
                HelpPoint hp = (HelpPoint)GetId(active[i]);
                hp.Purchased(false);
            }

            // Active help points are restored with false, then solved ones with true, so an id in
            // both lists ends up in the solved state.
            List<int> solved = GameProgress.SaveGame.SolvedHelpPoints;
            for (int i = 0; i < solved.Count; i++)
            {
                HelpPoint hp = (HelpPoint)GetId(solved[i]);
                hp.Purchased(true);
            }

            List<int> gates = GameProgress.SaveGame.ActivePermaGates;
            for (int i = 0; i < gates.Count; i++)
            {
                PermaGate gte = (PermaGate)GetId(gates[i]);
                gte.Activate();
            }

            // Update all objects one last time

            for (LinkedListNode<GameObject> node = inactive.First; node != null; node = node.Next)
            {
                // Only the inactive queue is visited, which after Load holds every loaded object.
                // The UpdateAction result is ignored here.
                node.Value.Update();
            }
        }

        /// <summary>
        /// Runs once per frame in a fixed order: reactivate nearby objects, Update, PostUpdate,
        /// deactivate distant objects, purge dead enemies, then tutorials. Reactivating first lets
        /// objects that came into range take part in this same frame.
        /// </summary>
        public static void Update()
        {
            // Add inactive objects back to active list
            UpdateInactiveObjects();

            // Update all active objects
            LinkedListNode<GameObject> node = updatelist.First;
            while (node != null)
            {
                // The next node is taken before Update because RemoveItem unlinks the current
                // node, after which its Next is null.
                LinkedListNode<GameObject> nextupdate = node.Next;

                GameObject.UpdateAction updated = node.Value.Update();
                if (updated == GameObject.UpdateAction.Delete)
                {
                    RemoveItem(node.Value);
                }

                node = nextupdate;
            }

            // PostUpdate starts only after every object has run Update, so it sees the whole
            // frame's results.
            node = updatelist.First;
            while (node != null)
            {
                node.Value.PostUpdate();

                node = node.Next;
            }

            // Remove or put-away active objects as necessary

            node = renderlist.First;
            // Walks renderlist, because it holds every active object including NoUpdate ones.
            while (node != null)
            {
                LinkedListNode<GameObject> nextnode = node.Next;

                int? distance = ActiveDistance(node.Value);
                // KeepActive objects are never sent back to the queue, however far away they are.
                if (distance != null && !node.Value.KeepActive)
                {
                    // The wait grows with distance. With range 75 and a distance of 200,
                    // ActiveDistance returns 250, so the next check comes 250 ticks from now.
                    node.Value.InactiveCheckTime = Global.ticker + distance.Value;

                    // The node must leave renderlist before AddToInactive reuses it, because a
                    // LinkedListNode can belong to only one list and AddBefore/AddLast throw
                    // otherwise.
                    RemoveFromActive(node);
                    AddToInactive(node);
                }

                node = nextnode;
            }

            // Check enemies from dead

            LinkedListNode<Enemy> e = enemies.First;

            while (e != null)
            {
                LinkedListNode<Enemy> nextenemy = e.Next;

                if (e.Value.IsDead)
                {
                    // The death is written to the save first, so ReadGameProgress will remove this
                    // enemy when the game is loaded again.
                    GameProgress.SaveGame.DeleteObject(e.Value.Id);
                    RemoveItem(e.Value);
                }

                e = nextenemy;
            }

            CheckTutorials();
        }

        /// <summary>
        /// Queues every inactive object with a nonzero InactiveCheckTime for an early recheck. The
        /// same nodes are moved, and UpdateInactiveObjects drains them 50 at a time.
        /// </summary>
        public static void UpdateAllInactiveObjects()
        {
            LinkedListNode<GameObject> node = inactive.First;

            while (node != null)
            {
                LinkedListNode<GameObject> nextnode = node.Next;

                if (node.Value.InactiveCheckTime != 0)
                {
                    inactive.Remove(node);
                    checkalllist.AddLast(node);
                }

                node = nextnode;
            }
        }

        /// <summary>
        /// Makes up to 50 checks from checkalllist, then checks every queued object that is due.
        /// The queue is sorted, so the second loop stops at the first object not yet due. The
        /// comparison is strict, so an object due at tick T is checked at T+1.
        /// </summary>
        static void UpdateInactiveObjects()
        {
            // Update a set number of checkalllist objects

            int remaining = 50;

            while (checkalllist.First != null && remaining > 0)
            {
                LinkedListNode<GameObject> node = checkalllist.First;
                // The node is unlinked first so that CheckInactiveObject can put it into either
                // the queue or renderlist.
                checkalllist.RemoveFirst();

                CheckInactiveObject(node);

                remaining--;
            }

            // Update inactive objects that have timed out

            while (inactive.First != null && Global.ticker > inactive.First.Value.InactiveCheckTime)
            {
                LinkedListNode<GameObject> node = inactive.First;
                inactive.RemoveFirst();

                CheckInactiveObject(node);
            }
        }

        /// <summary>
        /// Either schedules another check, using the distance-based wait, or activates the object
        /// when ActiveDistance returns null.
        /// </summary>
        private static void CheckInactiveObject(LinkedListNode<GameObject> o)
        {
            int? distance = ActiveDistance(o.Value);
            if (distance != null)
            {
                o.Value.InactiveCheckTime = Global.ticker + distance.Value;
                AddToInactive(o);
            }
            else
                AddToActive(o);
        }

        /// <summary>
        /// Inserts the node in ascending InactiveCheckTime order with a linear scan. A node with a
        /// time equal to existing ones goes before them.
        /// </summary>
        private static void AddToInactive(LinkedListNode<GameObject> obj)
        {
            LinkedListNode<GameObject> node = inactive.First;

            // Skip tutorial objects

            if (obj.Value.Type == ObjectType.Tutorial)
                return;

            while (node != null && obj.Value.InactiveCheckTime > node.Value.InactiveCheckTime)
            {
                node = node.Next;
            }

            if (node == null)
                inactive.AddLast(obj);
            else
                inactive.AddBefore(node, obj);
        }

        /// <summary>
        /// Activates an object. Reset runs on every activation, so objects restart their state each
        /// time they come into range. The caller's node goes into renderlist; updatelist gets a new
        /// node, since one node cannot sit in two lists.
        /// </summary>
        private static void AddToActive(LinkedListNode<GameObject> addobj)
        {
            addobj.Value.Reset();

            AddToList(ref renderlist, ref invrenderorder, addobj);
            if (!addobj.Value.NoUpdate)
                AddToList(ref updatelist, ref invupdateorder, new LinkedListNode<GameObject>(addobj.Value));

            if (addobj.Value.Solid)
                solid.AddLast(addobj.Value);

            if (addobj.Value.Type == ObjectType.Enemy)
                enemies.AddLast(addobj.Value as Enemy);
            if (addobj.Value.Type == ObjectType.Barrier)
                barriers.AddLast(addobj.Value);
            if (addobj.Value.Type == ObjectType.PowerUp)
                powerups.AddLast(addobj.Value as PowerUp);

            if (addobj.Value.IsLight)
                lights.AddLast(addobj.Value);

            if (addobj.Value is Interactable)
                interactables.AddLast(addobj.Value as Interactable);

            if (addobj.Value is Collectable)
                collectables.AddLast(addobj.Value as Collectable);
        }

        /// <summary>
        /// Undoes AddToActive. The per-kind lists are searched by value, and renderlist drops the
        /// exact node so that the caller can move it to the queue.
        /// </summary>
        private static void RemoveFromActive(LinkedListNode<GameObject> obj)
        {
            if (obj.Value.Solid)
                solid.Remove(obj.Value);

            if (obj.Value.Type == ObjectType.Enemy)
                enemies.Remove(obj.Value as Enemy);
            if (obj.Value.Type == ObjectType.Barrier)
                barriers.Remove(obj.Value);
            if (obj.Value.Type == ObjectType.PowerUp)
                powerups.Remove(obj.Value as PowerUp);

            if (obj.Value.IsLight)
                lights.Remove(obj.Value);

            if (obj.Value is Interactable)
                interactables.Remove(obj.Value as Interactable);

            if (obj.Value is Collectable)
                collectables.Remove(obj.Value as Collectable);

            renderlist.Remove(obj);
            if (!obj.Value.NoUpdate)
                updatelist.Remove(obj.Value);
        }

        /// <summary>
        /// Inserts before the first node whose rank is not lower, keeping the list sorted by rank.
        /// For example, adding Player (update rank 12) to [Vent 0, Torch 13] passes Vent and stops
        /// at Torch. A new object therefore goes before existing objects of the same type.
        /// </summary>
        private static void AddToList(ref LinkedList<GameObject> list, ref int[] invorder, LinkedListNode<GameObject> addobj)
        {
            LinkedListNode<GameObject> region = list.First;

            while (region != null && invorder[(int)addobj.Value.Type] > invorder[(int)region.Value.Type])
            {
                region = region.Next;
            }

            if (region == null)
                list.AddLast(addobj);
            else
                list.AddBefore(region, addobj);
        }

        /// <summary>
        /// Returns null when the object should be active, or else the number of ticks to wait
        /// before checking it again. Distance is Manhattan distance in MainX/MainY units to the
        /// player, or twice the distance to any open gate if that is smaller. The object counts as
        /// near below range + 20.
        /// </summary>
        private static int? ActiveDistance(GameObject obj)
        {
            int range = 75;
            if (obj.Type == ObjectType.StripLight || obj.Type == ObjectType.WallLight)
                range = 100;
            if (obj.Type == ObjectType.Tutorial)
                range = 50;

            // Example with range 75: the player is 150 away and a gate is 50 away. The gate gives
            // 100, which is below 150, so dist becomes 100. That is not below 95, so the result is
            // 2 × (100 − 75) = 50.
            Vector vdist = obj.Centre - player.Pos;
            int dist = Math.Abs(vdist.MainX) + Math.Abs(vdist.MainY);

            if (dist < (range + 20))
                return null;

            for (int i = 0; i < Gateway.list.Count; i++)
            {
                for (int j = 0; j <= 1; j++)
                {
                    Gate g = Gateway.list[i].gates[j];
                    if (g != null)
                    {
                        vdist = obj.Centre - g.GetPos(true, false, false);
                        int gatedist = Math.Abs(vdist.MainX) + Math.Abs(vdist.MainY);
                        gatedist *= 2;
                        if (gatedist < dist)
                            dist = gatedist;
                    }
                }
            }

            if (dist < (range + 20))
                return null;

            // Any non-null result is at least 2 × (95 − 75) = 40 ticks, because smaller distances
            // return null above.
            return 2 * (dist - range);
        }

        /// <summary>
        /// Returns at most one thought per call: the first unseen thought, in enum order, whose
        /// position test passes. It is marked seen before being returned, so it never shows twice.
        /// Returns null when none apply. The text key uses two digits, so i = 5 reads "THOUGHT_05".
        /// </summary>
        public static ThoughtBubble CheckStory()
        {
            for (int i = 0; i < (int)GameProgress.Thought.Count; i++)
            {
                GameProgress.Thought t = (GameProgress.Thought)i;
                // Seen thoughts are skipped. The bounds below compare the player's MainX/MainY
                // with fixed map coordinates, and each comparison includes its edge value.
                if (!GameProgress.SaveGame.SeenThought(t))
                {
                    bool show = false;
                    switch (t)
                    {
                        // Start needs no position, so the first call on a new save returns this
                        // thought.
                        case GameProgress.Thought.Start:
                            show = true;
                            break;
                        case GameProgress.Thought.EscapedExperiment:
                            if (player.Pos.MainX >= 592 && player.Pos.MainY <= 466)
                                show = true;
                            break;
                        case GameProgress.Thought.DoorLocked:
                            if (player.Pos.MainX >= 714 && player.Pos.MainY <= 468 && !GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Time))
                                show = true;
                            break;
                        case GameProgress.Thought.LittleHole:
                            if (player.Pos.MainX <= 704 && player.Pos.MainY >= 520)
                                show = true;
                            break;
                        case GameProgress.Thought.GatewayGun:
                            if (player.Pos.MainX <= 624 && player.Pos.MainY >= 510)
                                show = true;
                            break;
                        case GameProgress.Thought.Laser:
                            if (player.Pos.MainX <= 462)
                                show = true;
                            break;
                        case GameProgress.Thought.Basement:
                            if (player.Pos.MainX >= 552 && player.Pos.MainY >= 552)
                                show = true;
                            break;
                        case GameProgress.Thought.Torch:
                            if (player.Pos.MainX >= 678 && player.Pos.MainY >= 640)
                                show = true;
                            break;
                        case GameProgress.Thought.ScalingGun:
                            if (player.Pos.MainX <= 308 && player.Pos.MainY >= 620)
                                show = true;
                            break;
                        case GameProgress.Thought.ScaledDown:
                            if (player.Pos.MainX >= 730 && player.Pos.MainY <= 540)
                                show = true;
                            break;
                        case GameProgress.Thought.Mirror:
                            if (player.Pos.MainX >= 1136)
                                show = true;
                            break;
                        case GameProgress.Thought.TimeGun:
                            if (player.Pos.MainX <= 314 && player.Pos.MainY >= 650)
                                show = true;
                            break;
                        case GameProgress.Thought.MissingLift:
                            if (player.Pos.MainX >= 758 && player.Pos.MainY <= 450)
                                show = true;
                            break;
                        case GameProgress.Thought.DoubleLaser:
                            if (player.Pos.MainX >= 814 && player.Pos.MainY <= 440)
                                show = true;
                            break;
                        case GameProgress.Thought.RotationGun:
                            if (player.Pos.MainX >= 1046 && player.Pos.MainY <= 440)
                                show = true;
                            break;
                        case GameProgress.Thought.TimeSuit:
                            // The only bounded box among the thoughts: MainX from 254 to 280 and
                            // MainY from 510 to 540.
                            if (player.Pos.MainX >= 254 && player.Pos.MainY >= 510 && player.Pos.MainX <= 280 && player.Pos.MainY <= 540)
                                show = true;
                            break;
                        case GameProgress.Thought.NearlyThere:
                            if (player.Pos.MainX >= 1030 && player.Pos.MainY <= 310)
                                show = true;
                            break;
                    }

                    if (show)
                    {
                        string thought = TextMan.GetText("THOUGHT_" + i.ToString("00"));
                        ThoughtBubble tb = new ThoughtBubble(thought);

                        GameProgress.SaveGame.ThoughtShown(t);

                        return tb;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks every tutorial in enum order and can show several in one call, because nothing
        /// stops the loop after a match. Most tutorials are marked seen when shown, so they fire
        /// once. The pickup tutorials are not marked, and they fire on any frame when their count
        /// differs from the previous call.
        /// </summary>
        private static void CheckTutorials()
        {
            if (prevjumpboosts == -1)
                UpdatePreviousCounts();

            for (int i = 0; i < (int)GameProgress.Tutorial.Count; i++)
            {
                GameProgress.Tutorial t = (GameProgress.Tutorial)i;
                // Outside trial mode, the tutorial at index 31 is never shown.
                if (!Global.IsTrialMode && i == 31)
                    continue;
                if (GameProgress.SaveGame.SeenTutorial(t))
                    continue;
                
                bool show = false;
                bool locked = false;
                switch (t)
                {
                    case GameProgress.Tutorial.Initial:
                        show = true;
                        break;
                    case GameProgress.Tutorial.Enemy:
                        if (player.Pos.MainX >= 592 && player.Pos.MainY <= 466)
                            show = true;
                        break;
                    case GameProgress.Tutorial.Lives:
                        if (player.Pos.MainX >= 636 && player.Pos.MainY <= 466)
                            show = true;
                        break;
                    case GameProgress.Tutorial.TestTubes:
                        if (player.Pos.MainX >= 578 && player.Pos.MainY <= 486)
                            show = true;
                        break;
                    case GameProgress.Tutorial.ShowGatewayGun:
                        if (player.Pos.MainX <= 630 && player.Pos.MainY >= 510)
                            show = true;
                        break;
                    case GameProgress.Tutorial.ExplainGatewayGun:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
                            show = true;
                        break;
                    case GameProgress.Tutorial.GatewayBarrier:
                        if (player.Pos.MainX <= 511 && player.Pos.MainY >= 480 && player.Pos.MainY <= 492)
                            show = true;
                        break;
                    case GameProgress.Tutorial.LaserBeam:
                        if (player.Pos.MainX <= 491)
                            show = true;
                        break;
                    case GameProgress.Tutorial.OneWayDoor:
                        if (player.Pos.MainX >= 360 && player.Pos.MainY >= 506 && player.Pos.MainX <= 364 && player.Pos.MainY <= 512)
                            show = true;
                        break;
                    case GameProgress.Tutorial.MetalWall:
                        if (player.Pos.MainX >= 624 && GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
                            show = true;
                        break;
                    case GameProgress.Tutorial.LightSwitch:
                        if (player.Pos.MainY >= 624)
                            show = true;
                        break;
                    case GameProgress.Tutorial.Torch:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Torch))
                            show = true;
                        break;
                    case GameProgress.Tutorial.ScalingGateway:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Scaling))
                            show = true;
                        break;
                    case GameProgress.Tutorial.Mirror:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Mirror))
                            show = true;
                        break;
                    case GameProgress.Tutorial.TimeTravel0:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Time))
                            show = true;
                        break;
                    case GameProgress.Tutorial.TimeTravel1:
                        if (GateSelector.Selected == (int)GateSelector.Type.TimeTravel && Gateway.list[GateSelector.Selected].gates[0] != null)
                            show = true;
                        break;
                    case GameProgress.Tutorial.TimeTravel2:
                        if (GateSelector.Selected == (int)GateSelector.Type.TimeTravel && Gateway.list[GateSelector.Selected].gates[1] != null)
                            show = true;
                        break;
                    case GameProgress.Tutorial.TimeTravel3:
                        if (GateSelector.Selected == (int)GateSelector.Type.TimeTravel && Gateway.list[GateSelector.Selected].gates[1] != null)
                        {
                            // GetOtherTime returns a nullable value; Value throws if it has none.
                            if (Gateway.GetOtherTime().Value > Global.gametime)
                                show = true;
                        }
                        break;
                    case GameProgress.Tutorial.RotationGateway:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Rotate))
                            show = true;
                        break;
                    case GameProgress.Tutorial.JumpBoost:
                        if (GameProgress.SaveGame.JumpBoosts != prevjumpboosts)
                        {
                            show = true;
                            // Locked tutorials are never recorded as seen, so each later pickup of
                            // that kind shows the box again.
                            locked = true;
                        }
                        break;
                    case GameProgress.Tutorial.ExtraLife:
                        if (GameProgress.SaveGame.HeartsFound != prevhearts)
                        {
                            show = true;
                            locked = true;
                        }
                        break;
                    case GameProgress.Tutorial.ExtraEcho:
                        if (GameProgress.SaveGame.EchoesFound != prevechoes)
                        {
                            show = true;
                            locked = true;
                        }
                        break;
                    case GameProgress.Tutorial.ExtraTime:
                        if (GameProgress.SaveGame.TimeExtendsFound != prevtimeextends)
                        {
                            show = true;
                            locked = true;
                        }
                        break;
                    case GameProgress.Tutorial.TimeSuit:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.TimeSuit))
                            show = true;
                        break;
                    case GameProgress.Tutorial.SavePoint:
                        if (player.Pos.MainX >= 650 && player.Pos.MainY >= 520)
                            show = true;
                        break;
                    case GameProgress.Tutorial.PowerOrb:
                        show = true;
                        break;
                    case GameProgress.Tutorial.HelpPoint:
                        if (player.Pos.MainX >= 678)
                            show = true;
                        break;
                    case GameProgress.Tutorial.Multigun:
                        if (GameProgress.SaveGame.MultiGun)
                            show = true;
                        break;
                    case GameProgress.Tutorial.Map:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway))
                        {
                            if (player.Pos.MainX <= 534 && player.Pos.MainY >= 480)
                                show = true;
                        }
                        break;
                    case GameProgress.Tutorial.Recharger:
                        if (player.Pos.MainX <= 684 && player.Pos.MainY >= 520)
                            show = true;
                        break;
                    case GameProgress.Tutorial.SideEnemy:
                        if (player.Pos.MainX <= 422)
                            show = true;
                        break;
                    case GameProgress.Tutorial.EndOfDemo:
                        if (player.Pos.MainX >= 744 && player.Pos.MainY <= 550)
                            show = true;
                        break;
                    case GameProgress.Tutorial.AimView:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Gateway)
                            && player.Pos.MainX < 630 && player.Pos.MainY < 500)
                            show = true;
                        break;
                    case GameProgress.Tutorial.Shortcut:
                        if (player.Pos.MainX >= 650 && player.Pos.MainY >= 650
                            && player.Pos.MainX <= 659 && player.Pos.MainY <= 665)
                            show = true;
                        break;
                    case GameProgress.Tutorial.MirrorFineTune:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Mirror) &&
                            player.Pos.MainX < 1125)
                            show = true;
                        break;
                    case GameProgress.Tutorial.Wander:
                        if (GameProgress.SaveGame.HasCollected(GameProgress.MajorItem.Time) &&
                            player.Pos.MainX > 328)
                            show = true;
                        break;

                }
                if (show)
                {
                    // The box goes straight into the active lists, bypassing the inactive queue.
                    TutorialBox tb = new TutorialBox(t);
                    AddToActive(new LinkedListNode<GameObject>(tb));

                    if (!locked)
                        GameProgress.SaveGame.TutorialShown(t);
                }
            }

            // Runs after the loop, so a count change triggers its tutorial only on the frame it is
            // first seen.
            UpdatePreviousCounts();
        }

        private static void UpdatePreviousCounts()
        {
            prevjumpboosts = GameProgress.SaveGame.JumpBoosts;
            prevhearts = GameProgress.SaveGame.HeartsFound;
            prevechoes = GameProgress.SaveGame.EchoesFound;
            prevtimeextends = GameProgress.SaveGame.TimeExtendsFound;
        }

        /// <summary>
        /// Removes an object from every list by value, removing the first match in each, and clears
        /// its idlist slot. Each removal is a linear search. The object must not be null, because
        /// its IsLight flag is read.
        /// </summary>
        public static void RemoveItem(GameObject obj)
        {
            updatelist.Remove(obj);
            renderlist.Remove(obj);
            Enemy enemy = obj as Enemy;
            if (enemy != null)
                enemies.Remove(enemy);
            if (obj.IsLight)
                lights.Remove(obj);
            if (obj is Interactable)
                interactables.Remove(obj as Interactable);
            if (obj.Type ==  ObjectType.PowerUp)
                powerups.Remove(obj as PowerUp);
            if (obj.Type == ObjectType.Barrier)
                barriers.Remove(obj);
            if (obj is Collectable)
                collectables.Remove(obj as Collectable);

            solid.Remove(obj);
            inactive.Remove(obj);
            map.Remove(obj);

            idlist[obj.Id] = null;
        }

        /// <summary>
        /// Resets only objects in updatelist. NoUpdate and inactive objects are untouched; they are
        /// reset when AddToActive next runs for them.
        /// </summary>
        public static void Reset()
        {
            LinkedListNode<GameObject> node = updatelist.First;
            while (node != null)
            {
                node.Value.Reset();
                node = node.Next;
            }
        }

        /// <summary>
        /// Returns null before the first Load and for removed objects. An id outside 0..2047
        /// throws.
        /// </summary>
        public static GameObject GetId(int id)
        {
            return idlist == null ? null : idlist[id];
        }

        /// <summary>
        /// Returns ObjectType.Null before the first Load. After RemoveItem it still returns the
        /// removed object's type.
        /// </summary>
        public static ObjectType GetType(int id)
        {
            return typelist == null ? ObjectType.Null : typelist[id];
        }

        /// <summary>
        /// Reaches only objects in updatelist; inactive and NoUpdate objects are not told.
        /// </summary>
        public static void CancelFutureEvents()
        {
            LinkedListNode<GameObject> node = updatelist.First;
            while (node != null)
            {
                node.Value.CancelFutureEvents();
                node = node.Next;
            }
        }

        /// <summary>
        /// Returns a new list that holds the active power-ups followed by those in the inactive
        /// queue, so changing it leaves the object lists unchanged.
        /// </summary>
        public static List<PowerUp> GetAllPowerups()
        {
            List<PowerUp> pups = new List<PowerUp>(powerups);

            for (LinkedListNode<GameObject> node = inactive.First; node != null; node = node.Next)
            {
                if (node.Value.Type == ObjectType.PowerUp)
                    pups.Add(node.Value as PowerUp);
            }
            return pups;
        }

        /// <summary>
        /// Casts a ray from pt and returns the nearest solid or barrier object it hits, or null if
        /// the map or nothing is nearest. hitpt and hitdirn start from the map's result. Angle 0
        /// points toward smaller y and positive angles turn toward larger x. Each object's box is
        /// taken at PosAtTime(time).
        /// </summary>
        public static GameObject LineOfSight(Vector pt, float angle, int time, out Vector hitpt, out Direction hitdirn)
        {
            LinkedListNode<GameObject> node;
            Vector iterpt;
            Direction iterdirn;
            GameObject hitobj = null;

            angle = MathHelper.WrapAngle(angle);

            // The comparisons are strict, so at angle exactly 0 left and right are both false. The
            // x-face tests, which divide by tan(angle), are then skipped.
            bool pos = (angle > -MathHelper.PiOver2 && angle < MathHelper.PiOver2);
            bool neg = (angle < -MathHelper.PiOver2 || angle > MathHelper.PiOver2);
            bool left = (angle < 0);
            bool right = (angle > 0);

            Global.Map.LineOfSight(pt, angle, out hitpt, out hitdirn);

            for (int i = 0; i < 2; i++)
            {
                if (i == 0)
                    node = solid.First;
                else
                    node = barriers.First;

                while (node != null)
                {
                    Vector tl = node.Value.PosAtTime(time);
                    Vector br = tl + node.Value.Size;

                    double m = Math.Tan(angle);

                    iterdirn = Direction.None;
                    iterpt = new Vector();
                    // Moving right hits the box's left edge at x = tl.x. For example, with angle
                    // π/4 (m = 1), pt = (0, 100) and tl.x = 20, stopy = 100 − 20 = 80. A
                    // ViewThrough flag for that direction lets the ray pass through this face.
                    if ((node.Value.ViewThrough & Direction.Right) == 0
                        && right && tl.x > pt.x)
                    {
                        int stopy = pt.y - (int)((tl.x - pt.x) / m);
                        if (stopy >= tl.y && stopy <= br.y)
                        {
                            iterpt = new Vector(tl.x, stopy);
                            iterdirn = Direction.Right;
                        }
                    }
                    else if ((node.Value.ViewThrough & Direction.Left) == 0)
                    {
                        if (left && br.x < pt.x)
                        {
                            int stopy = pt.y - (int)((br.x - pt.x) / m);
                            if (stopy >= tl.y && stopy <= br.y)
                            {
                                iterpt = new Vector(br.x, stopy);
                                iterdirn = Direction.Left;
                            }
                        }
                    }
                    // The same idea for horizontal faces: stopx is where the ray crosses the box's
                    // top or bottom edge. If it is set, it replaces any x-face result from above
                    // for this box.
                    if ((node.Value.ViewThrough & Direction.Down) == 0
                        && neg && tl.y > pt.y)
                    {
                        int stopx = pt.x - (int)((tl.y - pt.y) * m);
                        if (stopx >= tl.x && stopx <= br.x)
                        {
                            iterpt = new Vector(stopx, tl.y);
                            iterdirn = Direction.Down;
                        }
                    }
                    else if ((node.Value.ViewThrough & Direction.Up) == 0)
                    {
                        if (pos && br.y < pt.y)
                        {
                            int stopx = pt.x - (int)((br.y - pt.y) * m);
                            if (stopx >= tl.x && stopx <= br.x)
                            {
                                iterpt = new Vector(stopx, br.y);
                                iterdirn = Direction.Up;
                            }
                        }
                    }

                    if (iterdirn != Direction.None)
                    {
                        // The comparison is >=, so on a tie a later object wins over the map and
                        // over earlier objects. The returned direction is the direction of travel
                        // that struck the face.
                        if (hitdirn == Direction.None
                            || (hitpt - pt).DistSquared() >= (iterpt - pt).DistSquared())
                        {
                            hitpt = iterpt;
                            hitdirn = iterdirn;
                            hitobj = node.Value;
                        }
                    }

                    node = node.Next;
                }
            }

            return hitobj;
        }

        /// <summary>
        /// Only active objects with the IsLight flag contribute light.
        /// </summary>
        public static void SetLights(Map.Mapping mapping, int time)
        {
            LinkedListNode<GameObject> node;

            node = lights.First;
            while (node != null)
            {
                node.Value.SetLight(mapping, time);

                node = node.Next;
            }
        }

        /// <summary>
        /// Draws the active objects that are not foreground. RenderFore draws the rest, so between
        /// the two passes each active object is drawn once, each pass in render order.
        /// </summary>
        public static void Render(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            LinkedListNode<GameObject> node;

            node = renderlist.First;
            while (node != null)
            {
                if (!node.Value.Foreground)
                    node.Value.Render(batch, mapping, time);

                node = node.Next;
            }
        }

        public static void RenderFore(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            LinkedListNode<GameObject> node;

            node = renderlist.First;
            while (node != null)
            {
                if (node.Value.Foreground)
                    node.Value.Render(batch, mapping, time);

                node = node.Next;
            }
        }

        /// <summary>
        /// Draws from the map list, so objects show on the map whether or not they are currently
        /// active. Passing false selects the background map layer and RenderForeMapStuff passes
        /// true.
        /// </summary>
        public static void RenderMapStuff(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            LinkedListNode<GameObject> node;

            node = map.First;
            while (node != null)
            {
                node.Value.RenderMap(batch, mapping, time, false);

                node = node.Next;
            }
        }

        public static void RenderForeMapStuff(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            LinkedListNode<GameObject> node;

            node = map.First;
            while (node != null)
            {
                node.Value.RenderMap(batch, mapping, time, true);

                node = node.Next;
            }
        }
    }
}

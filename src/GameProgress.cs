/*
 * Keeps three in-memory save slots of player progress and settings, and writes them to or reads
 * them from one binary file in an XNA storage container. Gameplay code changes the slot chosen by
 * SaveId through the instance methods, such as pickups, removed objects, switches and help points.
 * Save starts a background thread that writes every slot after a storage device is available. Load
 * rebuilds all slots from the file, converting older format versions as it reads. Update and
 * Render share a static countdown that keeps a "saved" icon on screen for a while after each
 * write.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Gateways
{
    class GameProgress
    {
        /// <summary>
        /// Written first in the file and passed to every LoadInfo call; raising it means adding
        /// matching version-gated reads in LoadInfo.
        /// </summary>
        private const int SAVE_GAME_VERSION = 8;
        /// <summary>
        /// At most one writer thread is kept; Save joins the previous one before starting another,
        /// so two writes never overlap.
        /// </summary>
        static Thread savethread;
        /// <summary>
        /// Counts down once per Update call; while above zero, Render draws the saved icon.
        /// </summary>
        static int savedelay;
        /// <summary>
        /// Created in the static constructor, so the graphics device must already exist the first
        /// time GameProgress is used.
        /// </summary>
        static SpriteBatch batch;
        const string Container = "Gateways";
		const string SaveFile = "Gateways.sav";

        public const int HELP_POINTS = 62;
        public const int POWER_UPS = 28;
        public const int POWER_ORBS = 500;
        public const int ENEMIES = 78;

        public enum MajorItem 
        {
            Start,
            Gateway,
            Torch,
            Scaling,
            Mirror,
            Time,
            Rotate,
            TimeSuit,
            Count
        }

        public enum Thought
        {
            Start,
            EscapedExperiment,
            DoorLocked,
            LittleHole,
            GatewayGun,
            Laser,
            Basement,
            Torch,
            ScalingGun,
            ScaledDown,
            Mirror,
            TimeGun,
            MissingLift,
            DoubleLaser,
            RotationGun,
            TimeSuit,
            NearlyThere,
            Count
        }

		public enum Tutorial
		{
			Initial,
			Enemy,
            Lives,
            TestTubes,
            ShowGatewayGun,
            ExplainGatewayGun,
            GatewayBarrier,
            LaserBeam,
            OneWayDoor,
            MetalWall,
            LightSwitch,
            Torch,
            ScalingGateway,
            Mirror,
            TimeTravel0,
            TimeTravel1,
            TimeTravel2,
            TimeTravel3,
            RotationGateway,
            JumpBoost,
            ExtraLife,
            ExtraEcho,
            ExtraTime,
            TimeSuit,
            SavePoint,
            PowerOrb,
            HelpPoint,
            Multigun,
            Map,
            Recharger,
            SideEnemy,
            EndOfDemo,
            AimView,
            Shortcut,
            MirrorFineTune,
            Wander,
			Count
		}

        /// <summary>
        /// Highest major item reached; HasCollected and the conversion code compare it by enum
        /// order.
        /// </summary>
        MajorItem item;
        bool multigun;
        int orbs;
        int hearts;

        int jumpboosts;
        int pastechoes;
        int timeextends;

        /// <summary>
        /// Indexed by the Tutorial and Thought enum values; both arrays hold 128 entries, and their
        /// length also sets how many flags the file stores.
        /// </summary>
        bool[] tutorials;

        bool[] thoughts;

        int savepointid;

        int powerupsfound;

        /// <summary>
        /// Ids of objects removed from the world; TotalOrbsFound and EnemiesKilled classify them
        /// through Objects.GetType.
        /// </summary>
        List<int> deleteobjects;
        List<int> onswitches;
        List<int> activehelppoints;
        List<int> solvedhelppoints;

        List<int> permagates;

        bool newsave;

        byte sound;
        byte music;

        public bool fullscreen;
        public bool rumble;
        public bool autosave;

        public int difficulty;

        public int screenwidth; 
        public int screenheight;

        public MapFog fog;

        /// <summary>
        /// Index of the active slot; nothing here checks it, so it must stay within 0 to 2 to match
        /// the three-slot array.
        /// </summary>
        static int saveid;
        public static int SaveId
        {
            get { return GameProgress.saveid; }
            set { GameProgress.saveid = value; }
        }

        static GameProgress[] saves;

        public static GameProgress SaveGame
        {
            get
            {
                return saves[GameProgress.saveid];
            }
        }
        public static GameProgress GetSaveGame(int id)
        {
            return saves[id];
        }

        /// <summary>
        /// Replaces the slot in memory only; the file keeps the old data until the next Save writes
        /// all slots.
        /// </summary>
        public static void DeleteSave(int id)
        {
            saves[id] = new GameProgress();
        }

        /// <summary>
        /// Runs once, on first use of the class; Reset fills the slots so SaveGame never returns
        /// null before Load.
        /// </summary>
        static GameProgress()
		{
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            saves = new GameProgress[3];
            Reset();
		}

        /// <summary>
        /// New instances carry the constructor defaults; Load calls this first, so any early return
        /// or read failure leaves default slots.
        /// </summary>
        static void Reset()
        {
            for (int i = 0; i < saves.Length; i++)
            {
                saves[i] = new GameProgress();
            }
        }

		public static void Update()
		{
			if (savedelay > 0)
				savedelay--;
		}

        /// <summary>
        /// Draws the icon centred horizontally, 160 scaled pixels above the bottom edge; at 720
        /// high and scale 1 it sits at y = 560.
        /// </summary>
        public static void Render()
		{
            if (savedelay > 0)
            {
                batch.Begin();
                GameTex tex = ContentStore.HUD.saved[0];
                Vector2 pos = new Vector2(Global.screenWidth / 2, Global.screenHeight - ( 160 * Global.ScreenScaleF));
                tex.Draw(batch, pos, Color.White, 0, tex.Centre, Global.ScreenScaleF, SpriteEffects.None, 0);
                batch.End();
            }
		}

        /// <summary>
        /// Returns true at once without waiting for the write; a missing container or a write error
        /// is never reported to the caller.
        /// </summary>
        public static bool Save(int? savepointid = null)
        {
            // Setting usedevice lets SaveThread wait for a device; a disconnected device is
            // dropped here so the thread waits for a new one instead of using it.
            Global.usedevice = true;
            if (Global.device != null)
            {
                if (!Global.device.IsConnected)
                {
                    Global.device = null;
                }
            }

            if (savethread != null)
                savethread.Join();
            
            // With a save point id the current slot records where to respawn, stops counting as
            // new, and takes the live volumes; without one only the stored data is rewritten.
            if (savepointid != null)
            {
                GameProgress.SaveGame.savepointid = savepointid.Value;
                GameProgress.SaveGame.NewSave = false;
                GameProgress.SaveGame.sound = Global.soundman.SoundVolume;
                GameProgress.SaveGame.music = Global.soundman.MusicVolume;
            }

            savethread = new Thread(new ThreadStart(GameProgress.SaveThread));
            savethread.Start();
            return true;
        }

        /// <summary>
        /// Blocks the calling thread on the async wait handle until the container opens; any
        /// exception, including from the wait, yields null.
        /// </summary>
        private static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            StorageContainer container = null;
            try
            {
                IAsyncResult asyncResult = storageDevice.BeginOpenContainer(saveGameName, null, null);
                asyncResult.AsyncWaitHandle.WaitOne();

                container = storageDevice.EndOpenContainer(asyncResult);
                asyncResult.AsyncWaitHandle.Close();
            }
            catch (Exception)
            {
                container = null;
            }
            return container;
        }

		/// <summary>
		/// Polls every 100 ms until a device is set or usedevice is cleared; a cleared flag ends
		/// the thread without writing.
		/// </summary>
		private static void SaveThread()
		{
            while (Global.usedevice && Global.device == null)
            {
                Thread.Sleep(100);
            }
            if (!Global.usedevice)
                return;
			
			// Set before opening the container, so the icon shows even if the open or the write
			// then fails.
			savedelay = 100;
            StorageContainer container = OpenContainer(Global.device, Container);

            if (container == null)
                return;

            Stream stream = null;
            BinaryWriter writer = null;
            try
            {
                // FileMode.Create truncates the file, and all three slots are written each time;
                // the layout is the version int, one bool flag, then each slot in index order.
                stream = container.OpenFile(SaveFile, FileMode.Create, FileAccess.Write, FileShare.Write);
                writer = new BinaryWriter(stream);
                writer.Write(SAVE_GAME_VERSION);
                writer.Write(false); // demo version
                for (int s = 0; s < saves.Length; s++)
                    saves[s].SaveInfo(writer);
            }
            catch (Exception)
            {
            }
            // Closing is tried even after a failed write, and its own errors are swallowed, so the
            // container is still disposed.
            try
            {
                if (writer != null)
                    writer.Close();
                if (stream != null)
                    stream.Close();
            }
            catch (Exception)
            {
            }
            container.Dispose();
		}

		/// <summary>
		/// Runs on the calling thread and does nothing if no connected device exists or the file is
		/// missing, leaving default slots.
		/// </summary>
		public static void Load()
		{
            Reset();
            // Preset from trial mode, then replaced by the flag stored in the file when one is
            // read.
            demoload = Global.IsTrialMode;
            if (Global.device == null)
                return;

            if (!Global.device.IsConnected)
                return;

            StorageContainer container = OpenContainer(Global.device, Container);
            if (container == null)
                return;

            if (!container.FileExists(SaveFile))
            {
                container.Dispose();
                return;
            }

            Stream stream = null;
            BinaryReader reader = null;
            try
            {
                stream = container.OpenFile(SaveFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                reader = new BinaryReader(stream);
                int version = reader.ReadInt32();
                demoload = reader.ReadBoolean();
                // Every slot is read with the same file version; a failure in any slot resets all
                // three, including the ones already read.
                for (int s = 0; s < saves.Length; s++)
                {
                    saves[s].LoadInfo(reader, version);
                    saves[s].CheckAchievements();
                }
            }
            catch (Exception)
            {
                Reset();
            }

            if (reader != null)
                reader.Close();
            if (stream != null)
                stream.Close();
 
            container.Dispose();
		}

        static bool demoload;


        public int SavePointId
        {
            get { return savepointid; }
        }

        /// <summary>
        /// Starting values for a fresh slot; sound and music sit at 128 of the byte range 0 to 255,
        /// and the screen size starts at 1280 by 720.
        /// </summary>
        public GameProgress()
        {
            newsave = true;
            item = MajorItem.Start;
            multigun = false;
            orbs = 0;
            hearts = 0;
            jumpboosts = 0;
            pastechoes = 0;
            timeextends = 0;
            tutorials = new bool[128];
            thoughts = new bool[128];

            savepointid = 344;

            powerupsfound = 0;

            sound = 128;
            music = 128;

            screenwidth = 1280;
            screenheight = 720;

            rumble = true;
            autosave = true;

            difficulty = 0;

            fog = new MapFog();

            deleteobjects = new List<int>();
            onswitches = new List<int>();
            activehelppoints = new List<int>();
            solvedhelppoints = new List<int>();
            permagates = new List<int>();
        }

        /// <summary>
        /// Relies on items being gained in enum order: with item at Mirror, HasCollected(Torch) and
        /// HasCollected(Scaling) are true, HasCollected(Time) is false.
        /// </summary>
        public bool HasCollected(MajorItem check)
        {
            return item >= check;
        }

        public bool MultiGun
        {
            get { return multigun; }
        }

        public int OrbCount
        {
            get
            {
                return orbs;
            }
            set
            {
                orbs = value;
            }
        }

        public int HeartsFound
        {
            get { return hearts; }
        }

        /// <summary>
        /// Three base hearts plus those found; with two found the player can hold five.
        /// </summary>
        public int MaxHearts
        {
            get { return 3 + hearts; }
        }

        public int EchoesFound
        {
            get { return pastechoes; }
        }

        /// <summary>
        /// Two base echoes plus those found.
        /// </summary>
        public int PastEchoes
        {
            get { return 2 + pastechoes; }
        }

        public int TimeExtendsFound
        {
            get { return timeextends; }
        }

        /// <summary>
        /// Each time extend adds 200 to the POWER_ORBS base; with two found the length is 500 + 400
        /// = 900.
        /// </summary>
        public int TimeSlipLength
        {
            get { return POWER_ORBS + 200*timeextends; }
        }

        public int JumpBoosts
        {
            get { return jumpboosts; }
        }

        public bool SeenTutorial(Tutorial tut)
        {
            return tutorials[(int)tut];
        }

        public void TutorialShown(Tutorial tut)
        {
            tutorials[(int)tut] = true;
        }

        public bool SeenThought(Thought thought)
        {
            return thoughts[(int)thought];
        }

        public void ThoughtShown(Thought thought)
        {
            thoughts[(int)thought] = true;
        }

        public List<int> DeletedObjects
        {
            get { return deleteobjects; }
        }

        public List<int> OnSwitches
        {
            get { return onswitches; }
        }

        public List<int> ActiveHelpPoints
        {
            get { return activehelppoints; }
        }

        public List<int> SolvedHelpPoints
        {
            get { return solvedhelppoints; }
        }

        public List<int> ActivePermaGates
        {
            get { return permagates; }
        }

        public byte SoundVolume
        {
            get { return this.sound; }
        }

        public byte MusicVolume
        {
            get { return this.music; }
        }

        /// <summary>
        /// Weights solved help points by 32, power-ups by 64 and orbs by 1 against a fixed total,
        /// using integer division; 10 solved, 5 power-ups and 100 orbs give 100 * 740 / 4244 = 17.
        /// </summary>
        public int PercentComplete
        {
            get
            {
                int pickups = (32 * solvedhelppoints.Count) + (64 * powerupsfound) + TotalOrbsFound;
                int total = 4244;
                return 100 * pickups / total;
            }
        }

        public bool NewSave
        {
            get
            {
                return newsave;
            }
            set
            {
                newsave = value;
            }
        }

        /// <summary>
        /// Major items only ever raise item, so picking up the Torch after the Mirror leaves it at
        /// Mirror; counter pickups add one each, and every call counts toward powerupsfound.
        /// </summary>
        public void CollectedPowerUp(PowerUp.PowerUpType type)
        {
            if (type == PowerUp.PowerUpType.NormalGateway && item < MajorItem.Gateway)
            {
                item = MajorItem.Gateway;
            }
            if (type == PowerUp.PowerUpType.ScalingGateway && item < MajorItem.Scaling)
            {
                item = MajorItem.Scaling;
            }
            if (type == PowerUp.PowerUpType.Mirror && item < MajorItem.Mirror)
            {
                item = MajorItem.Mirror;
            }
            if (type == PowerUp.PowerUpType.TimeGateway && item < MajorItem.Time)
            {
                item = MajorItem.Time;
            }
            if (type == PowerUp.PowerUpType.RotateGateway && item < MajorItem.Rotate)
            {
                item = MajorItem.Rotate;
            }
            if (type == PowerUp.PowerUpType.TimeSuit && item < MajorItem.TimeSuit)
            {
                item = MajorItem.TimeSuit;
            }
            if (type == PowerUp.PowerUpType.Heart)
            {
                hearts++;
                // Refreshes the player's lives after the heart count rises, so MaxHearts must
                // already include the new heart.
                Objects.player.MaxLives();
            }

            if (type == PowerUp.PowerUpType.JumpBoost)
            {
                jumpboosts++;
            }
            if (type == PowerUp.PowerUpType.ExtraEcho)
            {
                pastechoes++;
            }
            if (type == PowerUp.PowerUpType.ExtraTime)
            {
                timeextends++;
            }
            if (type == PowerUp.PowerUpType.Torch && item < MajorItem.Torch)
            {
                item = MajorItem.Torch;
            }
            if (type == PowerUp.PowerUpType.Multigun)
            {
                multigun = true;
            }
            powerupsfound++;
            CheckAchievements();
        }

        /// <summary>
        /// Duplicate ids are ignored, so orb and enemy counts cannot be raised twice by the same
        /// object.
        /// </summary>
        public void DeleteObject(int id)
        {
            if (!deleteobjects.Contains(id))
            {
                deleteobjects.Add(id);
                CheckAchievements();
            }
        }

        /// <summary>
        /// Unlike DeleteObject these adders keep no duplicate check; the same id can appear more
        /// than once.
        /// </summary>
        public void SwitchHit(int id)
        {
            onswitches.Add(id);
        }

        /// <summary>
        /// A full solution goes to the solved list, which PercentComplete counts; otherwise the id
        /// goes to the active list.
        /// </summary>
        public void HelpPointPurchase(int id, bool fullsolution)
        {
            if (fullsolution)
                solvedhelppoints.Add(id);
            else
             activehelppoints.Add(id);
        }

        public void ActivatePermaGate(int id)
        {
            permagates.Add(id);
        }

        void CheckAchievements()
        {
        }

        /// <summary>
        /// Scans every removed id on each call, so the cost grows with the length of deleteobjects.
        /// </summary>
        public int TotalOrbsFound
        {
            get
            {
                int count = 0;
                for (int d = 0; d < this.deleteobjects.Count; d++)
                {
                    if (Objects.GetType(deleteobjects[d]) == ObjectType.Orb)
                        count++;
                }
                return count;
            }
        }

        public int EnemiesKilled
        {
            get
            {
                int count = 0;
                for (int d = 0; d < this.deleteobjects.Count; d++)
                {
                    if (Objects.GetType(deleteobjects[d]) == ObjectType.Enemy)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Field order here is the file format; LoadInfo must read the same fields in the same
        /// order, and a change needs a new SAVE_GAME_VERSION.
        /// </summary>
        public void SaveInfo(BinaryWriter writer)
        {
            writer.Write((int)item);
            writer.Write(multigun);
            writer.Write(orbs);
            writer.Write(hearts);
            writer.Write(jumpboosts);
            writer.Write(pastechoes);
            writer.Write(timeextends);

            for (int i = 0; i < tutorials.Length; i++)
            {
                writer.Write(tutorials[i]);
            }

            for (int i = 0; i < thoughts.Length; i++)
            {
                writer.Write(thoughts[i]);
            }

            // Each count is taken once: the game may add ids while this runs on the save thread.
            int count = deleteobjects.Count;
            writer.Write(count);
            for (int i = 0; i < count; i++)
                writer.Write(deleteobjects[i]);

            count = onswitches.Count;
            writer.Write(count);
            for (int i = 0; i < count; i++)
                writer.Write(onswitches[i]);

            count = activehelppoints.Count;
            writer.Write(count);
            for (int i = 0; i < count; i++)
                writer.Write(activehelppoints[i]);


            count = solvedhelppoints.Count;
            writer.Write(count);
            for (int i = 0; i < count; i++)
                writer.Write(solvedhelppoints[i]);

            count = permagates.Count;
            writer.Write(count);
            for (int i = 0; i < count; i++)
                writer.Write(permagates[i]);

            // Fullscreen and screen size come from the live graphics state, not from this slot's
            // fields; LoadInfo reads them back into fullscreen, screenwidth and screenheight.
            writer.Write(Global.graphics.IsFullScreen);

            writer.Write(Global.screenWidth);
            writer.Write(Global.screenHeight);

            writer.Write(rumble);
            writer.Write(autosave);
            writer.Write(difficulty);

            fog.Save(writer);

            writer.Write(savepointid);

            writer.Write(powerupsfound);
            writer.Write(newsave);
            writer.Write(sound);
            writer.Write(music);
        }

        /// <summary>
        /// Versions below 4 or above SAVE_GAME_VERSION read nothing and keep the defaults; since
        /// Load passes one version to every slot, all three slots then stay default.
        /// </summary>
        public void LoadInfo(BinaryReader reader, int version)
        {
            if (version < 4 || version > SAVE_GAME_VERSION)
                return;

            item = (MajorItem) reader.ReadInt32();
            multigun = reader.ReadBoolean();
            orbs = reader.ReadInt32();
            hearts = reader.ReadInt32();
            jumpboosts = reader.ReadInt32();
            pastechoes = reader.ReadInt32();
            timeextends = reader.ReadInt32();

            for (int i = 0; i < tutorials.Length; i++)
            {
                tutorials[i] = reader.ReadBoolean();
            }

            // Version 4 files hold no thought flags, so they are rebuilt from the tutorial flags
            // just read.
            if (version >= 5)
            {
                for (int i = 0; i < thoughts.Length; i++)
                {
                    thoughts[i] = reader.ReadBoolean();
                }
            }
            else
                CalculateThoughts();

            // Only these two lists are recreated; the help point and permagate lists are appended
            // to, so this expects a fresh instance, as Load gives after Reset.
            deleteobjects = new List<int>();
            onswitches = new List<int>();
            int count;

            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                deleteobjects.Add(reader.ReadInt32());

            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                onswitches.Add(reader.ReadInt32());

            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                activehelppoints.Add(reader.ReadInt32());

            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                solvedhelppoints.Add(reader.ReadInt32());

            // Permagates and fullscreen exist from version 6; screen size and rumble from 7;
            // autosave and difficulty from 8.
            if (version >= 6)
            {
                count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                    permagates.Add(reader.ReadInt32());

                this.fullscreen = reader.ReadBoolean();
            }

            if (version >= 7)
            {
                screenwidth = reader.ReadInt32();
                screenheight = reader.ReadInt32();
                rumble = reader.ReadBoolean();
            }

            if (version >= 8)
            {
                autosave = reader.ReadBoolean();
                difficulty = reader.ReadInt32();
            }
            else
            {
                // Files older than version 8 get difficulty 1, not the constructor default of 0.
                difficulty = 1;
            }
            

            fog.Load(reader);

            savepointid = reader.ReadInt32();
            powerupsfound = reader.ReadInt32();
            newsave = reader.ReadBoolean();
            sound = reader.ReadByte();
            music = reader.ReadByte();

            // Both conversions run after every field is read, because they test item, multigun and
            // deleteobjects; a version 5 file goes through both.
            if (version < 6)
                Calculate108Changes();

            if (version < 8)
                Calculate111Changes();
        }

        /// <summary>
        /// Marks the Start thought, then each later thought whose matching tutorial flag was
        /// already seen; some tutorials set more than one thought, such as TimeTravel0, which sets
        /// three.
        /// </summary>
        private void CalculateThoughts()
        {
            thoughts[(int)Thought.Start] = true;
            if (tutorials[(int)Tutorial.Enemy])
                thoughts[(int)Thought.EscapedExperiment] = true;

            if (tutorials[(int)Tutorial.HelpPoint])
                thoughts[(int)Thought.DoorLocked] = true;

            if (tutorials[(int)Tutorial.SavePoint])
                thoughts[(int)Thought.LittleHole] = true;

            if (tutorials[(int)Tutorial.ExplainGatewayGun])
                thoughts[(int)Thought.GatewayGun] = true;

            if (tutorials[(int)Tutorial.GatewayBarrier])
                thoughts[(int)Thought.Laser] = true;

            if (tutorials[(int)Tutorial.LightSwitch])
                thoughts[(int)Thought.Basement] = true;

            if (tutorials[(int)Tutorial.Torch])
                thoughts[(int)Thought.Torch] = true;

            if (tutorials[(int)Tutorial.ScalingGateway])
                thoughts[(int)Thought.ScalingGun] = true;

            if (tutorials[(int)Tutorial.ScalingGateway])
                thoughts[(int)Thought.ScaledDown] = true;

            if (tutorials[(int)Tutorial.Mirror])
                thoughts[(int)Thought.Mirror] = true;

            if (tutorials[(int)Tutorial.TimeTravel0])
                thoughts[(int)Thought.TimeGun] = true;

            if (tutorials[(int)Tutorial.TimeTravel0])
                thoughts[(int)Thought.MissingLift] = true;

            if (tutorials[(int)Tutorial.TimeTravel0])
                thoughts[(int)Thought.DoubleLaser] = true;

            if (tutorials[(int)Tutorial.RotationGateway])
                thoughts[(int)Thought.RotationGun] = true;

            if (tutorials[(int)Tutorial.TimeSuit])
                thoughts[(int)Thought.TimeSuit] = true;

            if (tutorials[(int)Tutorial.Multigun])
                thoughts[(int)Thought.NearlyThere] = true;
        }

        /// <summary>
        /// Gives older saves the permagate and switch ids that the newer format stores, choosing
        /// them from the item reached and from whether objects 26 or 881 were removed.
        /// </summary>
        private void Calculate108Changes()
        {
            if (item >= MajorItem.Torch)
            {
                permagates.Add(1368);
                permagates.Add(1369);
            }
            if (item >= MajorItem.Scaling)
            {
                permagates.Add(1121);
                permagates.Add(1367);
            }
            if (item >= MajorItem.Mirror)
            {
                permagates.Add(1370);
                permagates.Add(1371);
            }
            if (deleteobjects.Contains(26))
            {
                permagates.Add(1372);
                permagates.Add(1373);
            }
            if (deleteobjects.Contains(881))
            {
                permagates.Add(1374);
                permagates.Add(1375);
            }

            // The AimView tutorial copies the MetalWall flag, and Shortcut counts as seen once the
            // Torch stage is reached.
            tutorials[(int)Tutorial.AimView] = tutorials[(int)Tutorial.MetalWall];
            tutorials[(int)Tutorial.Shortcut] = item >= MajorItem.Torch;

            
            if (item >= MajorItem.Torch)
                onswitches.Add(1380);

            if (item >= MajorItem.Scaling)
                onswitches.Add(1383);

            if (item >= MajorItem.Mirror)
                onswitches.Add(1388);

            if (multigun)
                onswitches.Add(1407);
            
        }

        /// <summary>
        /// Marks MirrorFineTune as seen from the Mirror stage and Wander from the Time stage, based
        /// on the loaded item.
        /// </summary>
        private void Calculate111Changes()
        {
            tutorials[(int)Tutorial.MirrorFineTune] = item >= MajorItem.Mirror;
            tutorials[(int)Tutorial.Wander] = item >= MajorItem.Time;
        }

        /// <summary>
        /// Starts from a full unlock, then, if the id is a HelpPoint, narrows progression to that
        /// help point's requirements with full orbs; the id becomes the save point even when it is
        /// not a HelpPoint.
        /// </summary>
        public void SetUpToRecord(int id)
        {
            UnlockEverything();
            HelpPoint help = Objects.GetId(id) as HelpPoint;
            if (help != null)
            {
                item = help.itemneeded;
                multigun = help.multigun;
                jumpboosts = help.jumpboosts;
                pastechoes = help.echoes;
                timeextends = help.timeextends;
                orbs = POWER_ORBS;
                // Goes through DeleteObject, so enemy ids already removed are skipped.
                for (int i = 0; i < help.enemies.Length; i++)
                    DeleteObject(help.enemies[i]);
            }
            savepointid = id;
        }

        /// <summary>
        /// Sets the top item and fixed counts, marks every tutorial and thought as seen, and
        /// appends the listed switch and permagate ids to the existing lists.
        /// </summary>
        public void UnlockEverything()
        {
            item = MajorItem.TimeSuit;
            hearts = 4;
            jumpboosts = 2;

            pastechoes = 8;
            timeextends = 4;
            multigun = true;

            for (int i = 0; i < tutorials.Length; i++)
            {
                tutorials[i] = true;
            }

            for (int i = 0; i < thoughts.Length; i++)
            {
                thoughts[i] = true;
            }

            // These four stay unseen after the full unlock, so their tutorials can still show.
            tutorials[(int)Tutorial.JumpBoost] = false;
            tutorials[(int)Tutorial.ExtraLife] = false;
            tutorials[(int)Tutorial.ExtraEcho] = false;
            tutorials[(int)Tutorial.ExtraTime] = false;


            onswitches.Add(113);
            onswitches.Add(129);
            onswitches.Add(143);
            onswitches.Add(256);
            onswitches.Add(264);
            onswitches.Add(265);
            onswitches.Add(266);
            onswitches.Add(267);
            onswitches.Add(268);
            onswitches.Add(282);
            onswitches.Add(297);
            onswitches.Add(447);


            permagates.Add(1368);
            permagates.Add(1369);
            permagates.Add(1121);
            permagates.Add(1367);
            permagates.Add(1370);
            permagates.Add(1371);
            permagates.Add(1372);
            permagates.Add(1373);
            permagates.Add(1374);
            permagates.Add(1375);

        }
    }
}

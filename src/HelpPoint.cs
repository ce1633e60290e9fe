/*
 * Runs a help station where the player spends orbs on a puzzle: a cheap purchase moves it to
 * CantComplete or CanComplete according to the player's progress, and a dearer one unlocks a
 * paused recording of the solution. Update moves the state forward as progress changes, and
 * Interact drives purchases with a two-press confirmation counted down by confirm. UpdateText and
 * UpdateFrame turn the state into the info box text and the sprite. Completion is judged by a
 * separate object looked up by completeid, and purchases are recorded in the save game.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using SpriteSheetRuntime;
using Mapping = Gateways.Map.Mapping;

namespace Gateways
{
	class HelpPoint : Interactable
	{

		public HelpPoint(BinaryReader reader) : base(reader)
		{
			// The base reader fills one info entry, so its position, orientation and scale are
			// kept before info is replaced by two entries, one for the frame and one for the tick
			// overlay.
			Vector pos = info[0].pos;
			Direction up = info[0].up;
			int scale = info[0].scale;

			info = new ObjectInfo[2];

			// Point frame
			info[0].Init();
			info[0].tex = ContentStore.Objects.helppoints[0][0];
			info[0].up = up;
			info[0].scale = scale;
			info[0].pos = pos;
			info[0].size = new Vector(0x20000, 0x30000);

			// Red tick
			info[1].Init();
			info[1].tex = ContentStore.Objects.helppointtick[0];
			info[1].up = up;
			info[1].scale = scale;
			info[1].pos = pos;
			info[1].size = new Vector(0x20000, 0x30000);

			flags |= Flags.NoCollision | Flags.NoInteract;

            // These reads must follow the base constructor's in this order: item, multigun flag,
            // three counts, an enemy id list prefixed by its length, then the completion object
            // id.
            itemneeded = (GameProgress.MajorItem)reader.ReadInt32();
            multigun = reader.ReadBoolean();
            jumpboosts = reader.ReadInt32();
            echoes = reader.ReadInt32();
            timeextends = reader.ReadInt32();
			enemies = new int[reader.ReadInt32()];
			for(int i=0; i<enemies.Length; i++) enemies[i] = reader.ReadInt32();
			completeid = reader.ReadInt32();

			infobox = new HelpPointBox(this, Scale);

			Init();

			UpdateFrame();
		}

		public override List<GameObject> GetChildObjects()
		{
			List<GameObject> objs = new List<GameObject>(1);
			objs.Add(infobox);
            return objs;
		}

		public override UpdateAction Update()
		{
			// Update confirmation timeout
			if(confirm > 0) confirm--;

			// Gate can be completed
			if(state == State.CantComplete && CanComplete)
			{
				// The change only goes one way; Update never sets CanComplete back to
				// CantComplete, even if the requirements stop holding.
				state = State.CanComplete;
			}

			// If the puzzle has been completed, treat the solution as bought
			UpdateFrame();
			// UpdateFrame has already run this tick, so the BoughtSolution sprite appears on the
			// next Update; this path stores the purchase as a full solution without taking any
			// orbs.
			if(state != State.BoughtSolution && Completed)
			{
				state = State.BoughtSolution;
				GameProgress.SaveGame.HelpPointPurchase(id, true);
			}

			return UpdateAction.None;
		}

		public override void SetLight(Mapping mapping, int time)
		{
			Color col = Color.Black;
			switch(state)
			{
				// Orange tinge when inactive
				case State.Inactive:
					col = new Color(0x64, 0x34, 0x0a);
					break;

				// Red tinge when gate can't be completed
				case State.CantComplete:
					col = new Color(0x70, 0x0a, 0x10);
					break;

				// Green tinge when gate can be completed
				case State.CanComplete:
					col = new Color(0x02, 0x64, 0x38);
					break;

				// Blue tinge when the solution is bought
				case State.BoughtSolution:
					col = new Color(0x10, 0x4e, 0x64);
					break;
			}

			Vector pos = GetPos(new Vector(0x8000, 0x4000));
			Effect_Lighting.AddCircleLight(mapping, pos, Global.LongMultiply(2, Size.x), col);
		}

		public override void RenderMap(SpriteBatch batch, Mapping mapping, int time, bool fore)
		{
			// Only render in foreground
			if(!fore || Completed) return;

			Vector2 pos = mapping.MapToScreen(Centre, false);
			SpriteSheetRuntime.SpriteSheet sheet = ContentStore.Objects.sheet;
			int index = sheet.GetIndex("helppointmap00");
			// The map sprite index starts at helppointmap00 for Inactive and goes one higher for
			// CantComplete and two higher for CanComplete. BoughtSolution uses the second step
			// only while the requirements hold.
			if(state != State.Inactive) ++index;
			if(state != State.Inactive && CanComplete) ++index;
			Rectangle source = sheet.SourceRectangle(index);
			Vector2 origin = new Vector2(source.Width / 2, source.Height / 2);
			// One full turn every 64 ticks, added to the map's own angle.
			float rotation = mapping.Angle + MathHelper.TwoPi * (Global.ticker & 63) / 64;
			batch.Draw(sheet.Texture, pos, source, Color.White, rotation, origin, mapping.Scale/32768f, SpriteEffects.None, 0);
		}

		public override Action Interact(bool interacting)
		{
			// Runs on every call, including non-interacting ones, so the box stays shown and its
			// text follows the current state and prompt.
			infobox.FadeOut = false;
			UpdateText();

			if(!interacting) return Action.None;

			// Trial check
			if(Global.IsTrialMode && id == 0x051d)
			{
				// Display marketplace for purchase
				if(Input.GetGamer().Privileges.AllowPurchaseContent) Guide.ShowMarketplace(Input.player.Value);
				return Action.None;
			}

			// CantUse is the default, so CantComplete, or CanComplete with enough orbs but living
			// enemies, plays the can't-use sound and spends nothing.
			Result result = Result.CantUse;
			switch(state)
			{
				// Buy one orb solution
				case State.Inactive:
					if(GameProgress.SaveGame.OrbCount >= CAN_SOLVE_COST)
					{
						// The first press arms confirm for CONFIRM_TIMEOUT updates, and a second
						// press before Update counts it to zero buys. With 12 orbs, two presses
						// leave 7.
						if(confirm == 0)
						{
							confirm = CONFIRM_TIMEOUT;
							result = Result.Activate;
						}
						else
						{
							confirm = 0;
							GameProgress.SaveGame.HelpPointPurchase(id, false);
							GameProgress.SaveGame.OrbCount -= CAN_SOLVE_COST;
							Purchased(false);
							result = Result.Confirm;

							// The game is saved only when Scale is exactly 0x10000.
							if(Scale == 0x10000) GameProgress.Save(id);
						}
					}
					else
					{
						Orb.NotEnough();
					}
					break;

				// Buy full orb solution
				case State.CanComplete:
					if(GameProgress.SaveGame.OrbCount >= SOLUTION_COST)
					{
						if(KilledEnemies)
						{
							if(confirm == 0)
							{
								confirm = CONFIRM_TIMEOUT;
								result = Result.Activate;
							}
							else
							{
								confirm = 0;
								GameProgress.SaveGame.HelpPointPurchase(id, true);
								GameProgress.SaveGame.OrbCount -= SOLUTION_COST;
								Purchased(true);
								result = Result.Confirm;

								if(Scale == 0x10000) GameProgress.Save(id);
							}
						}
					}
					else
					{
						Orb.NotEnough();
					}
					break;

				// Show animation
				case State.BoughtSolution:
					// Clears active gates and selects the normal gate type, then starts this id's
					// player and input recordings paused, under a greyscale effect.
					GateSelector.CancelAllGates(false);
					GateSelector.Selected = (int)GateSelector.Type.Normal;
					Objects.player.PlayRecording(id);
					InputRecord.PlayRecording("recordings/" + id.ToString("0000"));
					InputRecord.Paused = true;

					Effect_Greyscale.Start();

					result = Result.Confirm;
					break;
			}

			// Play sound
			if(result == Result.Activate) Global.soundman.PlaySound("Help_Point_Activate");
			if(result == Result.Confirm) Global.soundman.PlaySound("Help_Point_Confirm");
			if(result == Result.CantUse) Global.soundman.PlaySound("Help_Point_Cant_Use");

			return Action.None;
		}

		/// <summary>
		/// Changes only the state, not orbs or the save game. A partial purchase picks CanComplete
		/// or CantComplete from the current requirements, and a full one goes straight to
		/// BoughtSolution.
		/// </summary>
		public void Purchased(bool fullsolution)
		{
			if(!fullsolution)
			{
				if(CanComplete) state = State.CanComplete;
				else state = State.CantComplete;
			}
			else
			{
				state = State.BoughtSolution;
			}
		}

		private void UpdateFrame()
		{
			SpriteSheetAnimation anim = null;

			switch(state)
			{
				case State.Inactive: anim = ContentStore.Objects.helppoints[0]; break;
				case State.CantComplete: anim = ContentStore.Objects.helppoints[1]; break;
				case State.CanComplete: anim = ContentStore.Objects.helppoints[2]; break;
				case State.BoughtSolution: anim = ContentStore.Objects.helppoints[3]; break;
			}

			int length = anim.Length;
			// Advances one animation frame every 4 ticks and wraps at the animation length.
			info[0].tex = anim[Global.ticker / 4 % length];

			if(Completed)
			{
				info[1].tex = ContentStore.Objects.helppointtick[0];
			}
			else
			{
				// A null texture leaves the tick overlay empty until the completion object counts
				// as complete.
				info[1].tex = null;
			}
		}

		private void UpdateText()
		{
			// The pending purchase prompt overrides both the trial text and every state text.
			if(confirm > 0)
			{
				// Choice to buy
				infobox.Text = TextMan.GetText("HELPPOINT_INFO_05");
				return;
			}

			// Trial check
			if(Global.IsTrialMode && id == 0x051d)
			{
				// In trial mode can't buy
				infobox.Text = TextMan.GetText("HELPPOINT_INFO_06");
				return;
			}

			switch(state)
			{
				// Buy one orb solution
				case State.Inactive:
					infobox.Text = TextMan.GetText("HELPPOINT_INFO_00");
					break;

				// Gate can't be completed yet
				case State.CantComplete:
					infobox.Text = TextMan.GetText("HELPPOINT_INFO_01");
					break;

				// Buy full orb solution
				case State.CanComplete:
					if(KilledEnemies)
					{
						infobox.Text = TextMan.GetText("HELPPOINT_INFO_02");
					}
					else
					{
						infobox.Text = TextMan.GetText("HELPPOINT_INFO_03");
					}
					break;

				// Show animation
				case State.BoughtSolution:
					infobox.Text = TextMan.GetText("HELPPOINT_INFO_04");
					break;
			}
		}

		public bool CanComplete
		{
			get {
				// First check if all collectables are collected
                return GameProgress.SaveGame.HasCollected(itemneeded) &&
                    GameProgress.SaveGame.JumpBoosts >= jumpboosts &&
                    GameProgress.SaveGame.EchoesFound >= echoes &&
                    GameProgress.SaveGame.TimeExtendsFound >= timeextends &&
					(GameProgress.SaveGame.MultiGun || !multigun);
			}
		}

		public bool Completed
		{
			get {
				// -1 means there is no completion object, so the puzzle never counts as complete.
				// An id that no longer resolves counts as complete, and a resolved object of
				// another type never does.
				if(completeid == -1) return false;
				GameObject obj = Objects.GetId(completeid);
				if(obj == null) return true;

				// Active if a gate is open
				if(obj is Activator)
				{
					Activator activator = obj as Activator;
					return activator.AlwaysOn;
				}

				// Collectable if collected
				if(obj is Collectable)
				{
					Collectable collect = obj as Collectable;
					return collect.CollectTime != null;
				}

				// Enemy if killed
				if(obj is Enemy)
				{
					Enemy enemy = obj as Enemy;
					return enemy.IsDead;
				}

				return false;
			}
		}

		private bool KilledEnemies
		{
			get {
				// Ids that do not resolve are skipped, so an empty list, or one whose enemies are
				// all gone, gives true.
				for(int i=0; i<enemies.Length; i++)
				{
					GameObject obj = Objects.GetId(enemies[i]);
					if(obj != null)
					{
						Enemy enemy = obj as Enemy;
						if(!enemy.IsDead) return false;
					}
				}
				return true;
			}
		}

		public GameProgress.MajorItem itemneeded;
        public bool multigun;
        public int jumpboosts;
        public int echoes;
        public int timeextends;
		public int[] enemies;
		private int completeid;

		private State state = State.Inactive;

		private HelpPointBox infobox;
		/// <summary>
		/// Counts down once per Update; while it is nonzero, a purchase waits for its second press.
		/// </summary>
		private int confirm = 0;

		enum State
		{
			Inactive,
			CantComplete,
			CanComplete,
			BoughtSolution
		}

		enum Result
		{
			Activate,
			Confirm,
			CantUse
		}

		public const int CAN_SOLVE_COST = 5;
		public const int SOLUTION_COST = 40;

		private const int CONFIRM_TIMEOUT = 100;
	}

}

/*
 * A collectable power-up that is loaded from the map reader, animates an eight-frame sprite sheet,
 * and may depend on a help point being completable first. On its first collection it records the
 * power-up in the save data. It also adjusts the gate selector for some power-up types.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Gateways
{
	class PowerUp : Collectable
	{
		public enum PowerUpType
		{
            NormalGateway,
            ScalingGateway,
            Mirror,
            TimeGateway,
            RotateGateway,
            TimeSuit,
            Heart,
            JumpBoost,
            ExtraEcho,
            ExtraTime,
            Torch,
            Multigun
		};

		public PowerUpType poweruptype;
		private int helppointid; // the helppoint that must be done first

		/// <summary>
		/// The base constructor reads its own fields first, so the type and the help point id must
		/// follow them in the stream in this order.
		/// </summary>
		public PowerUp(BinaryReader reader) : base(reader)
		{
			poweruptype = (PowerUpType)reader.ReadInt32();
			helppointid = reader.ReadInt32();
			info[0].tex = ContentStore.Objects.powerups[(int)poweruptype][0];
			info[0].size = new Vector(131072, 131072);
			Init();
		}

        public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            SpriteSheetAnimation anim = ContentStore.Objects.powerups[(int)poweruptype];
            // Global.ticker rises once per Update, so each frame shows for four ticks and the
            // cycle repeats every 32 ticks. For example, ticker 37 gives 37 / 4 = 9, and 9 % 8 =
            // 1.
            info[0].tex = anim[(Global.ticker / 4) % 8];
            base.Render(batch, mapping, time);
        }

		/// <summary>
		/// Returns true if the required help point had been completed, or if no help point was given
		/// </summary>
		public bool CanReach
		{
			get
			{
				// An id of -1 means there is no prerequisite. Any other id is looked up as a
				// HelpPoint, and that point's CanComplete decides the result.
				if (helppointid == -1)
					return true;
                return (Objects.GetId(helppointid) as HelpPoint).CanComplete;
			}
		}

        /// <summary>
        /// The body runs only on the first collection. It saves the game only while Scale equals
        /// Vector.One. Collecting the torch cancels every gate. Collecting the scaling, time or
        /// rotating gateway selects that gate type.
        /// </summary>
        protected override void HasBeenCollected(int time, bool recollect)
        {
            if (!recollect)
            {
                GameProgress.SaveGame.CollectedPowerUp(poweruptype);
                if (Scale == Vector.One)
                {
                    // save the game with the powerup
                    GameProgress.Save(Id);
                }
                PowerUpScreen.Reset();
                Global.soundman.PlaySound("PowerUp_Acquired");
                if (poweruptype == PowerUpType.Torch)
                    GateSelector.CancelAllGates(false);  // disables all gates to stop gate check being out of sync
                if (poweruptype == PowerUpType.ScalingGateway)
                    GateSelector.Selected = (int)GateSelector.Type.Scaling;
                if (poweruptype == PowerUpType.TimeGateway)
                    GateSelector.Selected = (int)GateSelector.Type.TimeTravel;
                if (poweruptype == PowerUpType.RotateGateway)
                    GateSelector.Selected = (int)GateSelector.Type.Rotating;
            }
        }
	}
}

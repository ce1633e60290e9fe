/*
 * Runs a save station that saves the game and heals the player. With autosave on, touching it is
 * enough; with autosave off, the player must interact. Rendering cycles its sprite and spins its
 * map marker.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using SpriteSheetRuntime;
using Mapping = Gateways.Map.Mapping;

namespace Gateways
{
	class SavePoint : Interactable
	{

		public SavePoint(BinaryReader reader) : base(reader)
		{
			
			info[0].tex = ContentStore.Objects.savepoint[0];
			info[0].size = new Vector(0x20000, 0x30000);

			flags |= Flags.NoCollision | Flags.NoInteract | Flags.NoInput;

			// lastsavetime is static, so creating any save point holds off autosaves at every save
			// point for the next 50 ticks.
			lastsavetime = Global.ticker;

			Init();
		}

		public override void Render(SpriteBatch batch, Mapping mapping, int time)
		{
			SpriteSheetAnimation anim = ContentStore.Objects.savepoint;
			info[0].tex = anim[Global.ticker / 4 % anim.Length];
			base.Render(batch, mapping, time);
		}

		public override void SetLight(Mapping mapping, int time)
		{
			Vector pos = GetPos(new Vector(0x8000, 0x4000));
			Effect_Lighting.AddCircleLight(mapping, pos, Global.LongMultiply(2, Size.x), new Color(84, 50, 84));
		}

		public override void RenderMap(SpriteBatch batch, Mapping mapping, int time, bool fore)
		{
			if(!fore) return;

			Vector2 pos = mapping.MapToScreen(Centre, false);
			SpriteSheetRuntime.SpriteSheet sheet = ContentStore.Objects.sheet;
			Rectangle source = sheet.SourceRectangle("savepointmap00");
			Vector2 origin = new Vector2(source.Width / 2, source.Height / 2);
			// One full turn every 128 ticks, added to the map's angle.
			float rotation = mapping.Angle + MathHelper.TwoPi * (Global.ticker & 127) / 128;
			batch.Draw(sheet.Texture, pos, source, Color.White, rotation, origin, mapping.Scale/32768f, SpriteEffects.None, 0);
		}

		public override Action Interact(bool interacting)
		{
			// lastsavetime is updated on every touching call, saved or not, so standing still
			// keeps pushing it forward. A save happens only when contact resumes after a gap of
			// more than 50 ticks, and Heal is returned even if the save fails.
			if(!interacting && GameProgress.SaveGame.autosave)
			{
				if(Global.ticker > lastsavetime + 50 && GameProgress.Save(Id))
				{
					Global.soundman.PlaySound("Activate_Save");
				}
				lastsavetime = Global.ticker;
				return Action.Heal;
			}

			if(interacting && !GameProgress.SaveGame.autosave)
			{
				if(GameProgress.Save(Id))
				{
					Global.soundman.PlaySound("Activate_Save");
				}
				return Action.Heal;
			}

			return Action.None;
		}

		// The time of the last save prompt, used to stop the console spamming when permanently standing on the save point
		private static int lastsavetime = Global.ticker;
	}
}

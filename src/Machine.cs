/*
 * Level object one grid square in size that plays a whirring sound each update, positioned at its
 * centre and scaled.
 */
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
	class Machine : GameObject
	{
		public Machine(BinaryReader reader)
			: base(reader)
		{
			info[0].size = new Vector(Global.GRIDSIZE, Global.GRIDSIZE);
			Init();
		}

		public override UpdateAction Update()
		{
			Global.soundman.PlaySound("Whirring_Computer", Centre, info[main].scale);

			return UpdateAction.None;
		}
	}
}

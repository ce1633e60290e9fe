using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;

namespace Gateways
{
	class Sparks : GameObject
	{
		class Spark : GameObject
		{
			int lifespan;
			int time;


			public Spark()
			{
				info[0].tex = ContentStore.Objects.spark[0];
				// The size is the texture size divided by 32, in 16.16 units.
				info[0].size = new Vector((info[0].tex.Width << 16) / 32, (info[0].tex.Height << 16) / 32);
				flags |= Flags.CanCrossGates;
				flags &= ~Flags.Active;
				Init();
			}

			public void Start(Vector pos, int scale, int starttime)
			{
				info[main].pos = pos - Size / 2;
				info[main].scale = scale;

				// Random start velocity: x spans both sides, y is mostly upward with a small
				// downward part.
				vector = new Vector(Global.rnd.Next(32768) - 16384, Global.rnd.Next(16384) - 12000);

				flags |= Flags.Active;
				lifespan = 30 + Global.rnd.Next(10);

				time = starttime;
			}

			public override UpdateAction Update()
			{
				if (!Active)
				{
					return UpdateAction.None;
				}

				vector.y += 1024;
				Direction collisions;
				// only collides with objects and map boundaries
				if (Move(Global.Map, out collisions) != 0)
				{
					// Any collision keeps 7/8 of the speed and reverses the velocity on each
					// blocked axis.
					vector.x = Global.LongMultiply(vector.x, 57344);
					vector.y = Global.LongMultiply(vector.y, 57344);
					if (((collisions & Direction.Left) != 0) || ((collisions & Direction.Right) != 0))
					{
						vector.x = -vector.x;
					}
					if (((collisions & Direction.Up) != 0) || ((collisions & Direction.Down) != 0))
					{
						vector.y = -vector.y;
					}
				}

				// update angle
				info[0].angle = Global.VectorToAngle(vector);

				// update time
				time++;

				// fade out in last 10 frames
				float alpha = 1.0f;
				if (lifespan < 10)
				{
					alpha = lifespan / 10.0f;
				}
				info[0].color = new Microsoft.Xna.Framework.Color(alpha, alpha, alpha, alpha);

				// kill after life is up
				if (--lifespan == 0)
				{
					flags &= ~Flags.Active;
				}

				// base update now after updating lifespan since we might be removed from world
				return base.Update();
			}

			public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
			{
				if (!Active)
				{
					return;
				}

				// check if we are to render this frame
				if (time == this.time)
				{
					for (int i = 0; i < info.Length; i++)
					{
						info[i].Render(batch, mapping);
					}
				}
			}

			protected override int MoveThroughGate(int gatewayid, int gateid, bool updateview)
			{
				Gateway gateway = Gateway.list[gatewayid];

				// base moving through gate updates gate timer
				int dirnchange = base.MoveThroughGate(gatewayid, gateid, updateview);

				// get difference in times between entering and exiting gates
				int timediff = gateway.TimeDiff(gateid);

				// update our own time value so we don't get rendered at a different time
				time += timediff;

				return dirnchange;
			}
		}
		List<Spark> sparks;
		int nextspark;
		int createsparkcount;


		public Sparks(BinaryReader reader)
			: base(reader)
		{
			sparks = new List<Spark>();
			// Three groups of 15, so up to three bursts overlap before a group is reused.
			for (int i = 0; i < 15 * 3; i++)
			{
				sparks.Add(new Spark());
			}
		}

		public override UpdateAction Update()
		{
			// update active sparks
			for (int i = 0; i < sparks.Count; i++)
			{
				sparks[i].Update();
			}

			// create new sparks
			if (createsparkcount == 0)
			{
				// random chance for sparks to start creating every update
				if (Global.rnd.Next(64) == 17)
				{
					Global.soundman.PlaySound("Electric_Spark", Centre, info[main].scale);

					// each set of sparks lasts 20 time-units
					createsparkcount = 20;
				}
			}
			else
			{
				if (--createsparkcount == 0)
				{
					// create next bunch of 15 sparks here
					for (int i = 0; i < 15; i++)
					{
						sparks[nextspark + i].Start(Centre, info[0].scale, Global.gametime);
					}
					// Pool size is a multiple of 15, so a group never crosses the end of the list.
					nextspark = (nextspark + 15) % sparks.Count;
				}
			}

			return UpdateAction.None;
		}

		public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
		{
			// render only active sparks
			// only renders sparks for current time
			for (int i = 0; i < sparks.Count; i++)
			{
				sparks[i].Render(batch, mapping, time);
			}
		}
	}
}

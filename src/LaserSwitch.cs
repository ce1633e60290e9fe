/*
 * Defines a switch that a laser turns on. It plays a sound on each frame where its active state
 * changes, and picks its texture from that state and from whether it is a one-off switch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gateways
{
    class LaserSwitch : Activator
    {   
        public LaserSwitch(System.IO.BinaryReader reader) : base(reader)
        {
            info[0].tex = ContentStore.Objects.laserswitch[0];
            info[0].size = new Vector(131072, 131072);
            // Keeps the flags read by the base constructor and adds solidity, draw order, size
            // checking and activation by the swarm.
            flags = flags | Flags.Solid | Flags.MovingInFront | Flags.CheckSize | Flags.ActivateBySwarm;
            Init();
        }

        public void LaserHit(int time)
        {
            ActivateAt(time);
        }

        public override UpdateAction Update()
        {
            // Compares this tick with the one before, so each sound plays once per change rather
            // than every frame.
            if (IsActive(Global.gametime) && !IsActive(Global.gametime - 1))
            {
                Global.soundman.PlaySound("Laser_Switch_On", Centre, info[main].scale);
            }
            if (!IsActive(Global.gametime) && IsActive(Global.gametime - 1))
            {
                Global.soundman.PlaySound("Laser_Switch_Off", Centre, info[main].scale);
            }
            return UpdateAction.None;
        }

        public override void Render(SpriteBatch batch, Map.Mapping mapping, int time)
        {
            // Normal switches use textures 0 and 1, and one-off switches use 2 and 3, with +1 when
            // active. For example, an active one-off switch shows texture 3.
            int offset = 0;
            if (switchtype == SwitchType.OneOff)
            {
                offset = 2;
            }

            if (IsActive(time))
            {
                info[main].tex = ContentStore.Objects.laserswitch[offset + 1];
            }
            else
            {
                info[main].tex = ContentStore.Objects.laserswitch[offset];
            }
            base.Render(batch, mapping, time);
        }
    }
}

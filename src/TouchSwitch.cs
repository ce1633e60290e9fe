/*
 * An unmovable activator of fixed size that activates at the current game time on every update in
 * which the player overlaps it.
 */
using System.IO;

namespace Gateways
{
    class TouchSwitch : Activator
    {
        public TouchSwitch(BinaryReader reader) : base(reader)
        {
            info[0].size = new Vector(131072, 262144);
            flags |= Flags.Unmovable;
            Init();
        }

        public override UpdateAction Update()
        {
            if (Objects.player.Hit(Pos, Size))
                ActivateAt(Global.gametime);

            return UpdateAction.None;
        }
    }
}

/*
 * Tests laser segments against a mirror at its live position and at past echoes, shortening each
 * segment to its hit and giving the bounce angle. SetPos places the mirror by its centre or
 * deactivates it. A blocked hit on the live mirror leaves the laser unchanged and makes the next
 * PostUpdate skip the base step once; hitby names the laser that hit it and is cleared at each
 * Update.
 */
using Microsoft.Xna.Framework;

namespace Gateways
{
    class Mirror : GameObject
    {
        public enum HitType
        {
            None,
            Main,
            Echo
        };
        const float INCIDENCE_ERROR = 0.1f;
        Laser hitby;
        bool blockecho;

        public Mirror()
        {
            info[0].tex = ContentStore.Objects.mirror[0];
            flags |= Flags.Unhittable | Flags.SeesAll | Flags.KeepActive;
            Init();
        }

        public Laser HitBy { get { return hitby; } }

        //Set position of mirror, or null for inactive
        public void SetPos(Vector? pos, float angle, int scale)
        {
            Active = pos.HasValue;
            if (pos.HasValue)
            {
                // pos is the centre; the stored angle is a quarter turn off, so it runs along the
                // mirror surface.
                info[0].pos = pos.Value - Size/2;
                info[0].angle = angle - MathHelper.PiOver2;
                info[0].scale = scale;
            }
        }
        //Get the centre of the mirror, or null for not active
        public Vector? GetPos()
        {
            if (Active)
                return Centre;
            else
                return null;
        }

        public override UpdateAction Update()
        {
            hitby = null;
            return base.Update();
        }

        //Check if the laser hits the mirror or one of its echoes
        public HitType CheckHit(Laser laser, Vector p0, ref Vector p1, float angle, int time, bool block, ref float hitangle, out float newangle)
        {
            HitType result = HitType.None;
            newangle = 0;

            if (pastechoes != null)
            {
                //Check past echoes
                for (int i = 0; i < pastechoes[0].Count; i++)
                {
                    // Each echo hit moves p1 to the hit point, so later echoes and the live mirror
                    // are tested against the shorter segment and the nearest hit wins.
                    bool gotecho = pastechoes[0][i].GetAtTime(time, ref echo, i == pastechoes[0].Count - 1);
                    if (gotecho && Intersect(ref echo, p0, ref p1, angle, ref hitangle, ref newangle))
                        result = HitType.Echo;
                }
            }
            if (time == Global.gametime && Active)
            {
                //Check main object
                Vector oldp1 = p1;
                float oldhitangle = hitangle, oldnewangle = newangle;
                if (Intersect(ref info[0], p0, ref p1, angle, ref hitangle, ref newangle))
                {
                    if (block)
                    {
                        // A blocked hit undoes the segment and angle changes, so the result
                        // reflects only echo hits.
                        p1 = oldp1;
                        hitangle = oldhitangle;
                        newangle = oldnewangle;
                        blockecho = true;
                    }
                    else
                    {
                        result = HitType.Main;
                        hitby = laser;
                    }
                }
            }
            return result;
        }

        public override void PostUpdate()
        {
            if (blockecho)
            {
                blockecho = false;
                return;
            }
            
            base.PostUpdate();
        }

        bool Intersect(ref ObjectInfo info, Vector p0, ref Vector p1, float angle, ref float hitangle, ref float newangle)
        {
            // The segment runs this far either side of the centre along info.angle, growing with
            // the mirror's scale.
            int size = Global.LongMultiply(24576, info.scale);
            Vector offset = Global.AngleDistToVector(info.angle, size);
            Vector seg0 = info.Centre() + offset;
            Vector seg1 = info.Centre() - offset;
            float incidence = MathHelper.WrapAngle(info.angle - angle);
            // Rejects lasers within 0.1 radians of running parallel to the mirror in either
            // direction.
            if (incidence > -INCIDENCE_ERROR && incidence < INCIDENCE_ERROR || incidence < -MathHelper.Pi+INCIDENCE_ERROR || incidence > MathHelper.Pi-INCIDENCE_ERROR)
                return false; //Laser is not (quite) facing mirror

            Vector? intersect = Global.LineSegIntersect(p0, p1, seg0, seg1);
            if (intersect == null)
                return false;

            // Hits within 16 units of the start (256 is 16 squared) are ignored, so a segment
            // starting on the mirror is not caught at its start.
            if ((intersect.Value - p0).DistSquared() < 256)
                return false; //Starting point too close

            p1 = intersect.Value;
            if (MathHelper.WrapAngle(info.angle - angle) > 0)
                hitangle = info.angle + MathHelper.PiOver2;
            else
                hitangle = info.angle - MathHelper.PiOver2;
            
            newangle = angle + MathHelper.Pi;
            // Reflects the reversed ray about hitangle: a mirror along angle 0 hit by a laser at
            // pi/2 gives hitangle -pi/2 and newangle -5pi/2, straight back; the result is not
            // wrapped.
            newangle = hitangle + (hitangle - newangle);
            return true;
        }
    }
}

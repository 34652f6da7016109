using System;

namespace Valvilio
{
    /// <summary>
    /// One hit: what caused it, how much, which damage classes and the level time it happened at.
    /// </summary>
    public class DamageInfo
    {
        /// <summary>
        /// Each value is a single bit, so one hit can carry several damage classes at once.
        /// </summary>
        [Flags]
        public enum TypeFlag
        {
            Impact = (1 << 0),// JK_DAMAGE_FLAG_IMPACT	0x00001	Standard damage flag, used for things like shockwave damage, forcing.
            Energy = (1 << 1),// JK_DAMAGE_FLAG_ENERGY	0x00002	Standard damage flag, caused by energy weapons.
            Explosion = (1 << 2),// JK_DAMAGE_FLAG_EXPLOSION	0x00004	Standard damage flag, caused by explosions (e.g. thermal detonators) or impact with a projectile (e.g. rockets, proton grenade, etc...).
            Force = (1 << 3),// JK_DAMAGE_FLAG_FORCE	0x00008	This is the force flag, energy-based and has special considerations, but not handled at this time (?).
            Saber = (1 << 4),// JK_DAMAGE_FLAG_SABER	0x00010	Saber damage. Not used ever, creatures are hardcoded to take damage 200 before they are cut. Sabers can also be deflected with this damage flag.
            Drowning = (1 << 5),// JK_DAMAGE_FLAG_DROWNING	0x00020	Drowning damage.
        }

        public DamageInfo(Thing _Source, double _Amount, TypeFlag _TypeFlags, double _LevelTime)
        {
            Source = _Source;
            Amount = _Amount;
            TypeFlags = _TypeFlags;
            LevelTime = _LevelTime;
        }

        public Thing Source;
        public double Amount;
        public TypeFlag TypeFlags;
        public double LevelTime;
    }
}

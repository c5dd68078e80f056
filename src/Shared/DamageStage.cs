/*
 * Damage applied to an entity at a given stage, plus whether damage is normal, critical or shield.
 */
using System;
using SeltaliaAsync;

namespace Seltalia.Shared {
    [Serializable]
    public struct DamageStage {
        public int EntityId;
        public int Stage;
        public Damage AppliedDamage;
    }
    
    public enum DamageTypeEn
    {
        Normal,
        Critical,
        Shield
    }
}

using SeltaliaAsync;

namespace Seltalia.Shared {
    /// <summary>
    /// Result of a projectile hitting something.
    /// </summary>
    public enum ProjectileEffects
    {
        Hot, // has hitterCombat as parameter
        Uxo, // hits the first entitiy that is not part of hitterOwnerSide
        Blocked,
        Prevented,
    }
}

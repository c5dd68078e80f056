namespace Seltalia.Server
{
    /// <summary>
    /// Fixed distances for EvilHandPickup.DecideEvilInterest.Register, for interests that must win
    /// over those weighed by real distance (the smallest distance wins).
    /// </summary>
    public static class EvilActivityPriorities
    {
        /// <summary>
        /// A resting monster dropped into its resting room keeps resting.
        /// </summary>
        public const float Resting = 0f;
    }
}

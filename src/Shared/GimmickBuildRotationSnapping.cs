namespace Seltalia.Shared {
    /// <summary>
    /// How far a gimmick rotates per step while it is being placed.
    /// </summary>
    public enum GimmickBuildRotationSnapping
    {
        NinetyDegree,
        TwoSides,
        None,
        // Names used by callers; aliases of the values above.
        FourSides = NinetyDegree,
        Four = NinetyDegree,
        Full = None,
    }
}

namespace Seltalia.Shared {
    /// <summary>
    /// How far a gimmick rotates per step while it is being placed.
    /// </summary>
    public enum GimmickBuildRotationSnapping
    {
        NinetyDegree,
        TwoSides,
        None
    }
}

/*
 * Option enums for a particle system, covering brush detail, collision, color source, emission,
 * events, transitions, manipulators, mesh and pixel modes, origin, sorting, source, scatter space,
 * turbulence and velocity bending. Each is a plain list starting at 0, so its first member is the
 * default value of a field. OnPlaygroundParticle is the callback type for handlers that take a
 * PlaygroundEventParticle.
 */
namespace ParticlePlayground
{
    public enum BRUSHDETAILC
    {
        Perfect = 0,
        High = 1,
        Medium = 2,
        Low = 3,
    }

    public enum COLLISIONTYPEC
    {
        Physics3D = 0,
        Physics2D = 1,
    }

    public enum COLORSOURCEC
    {
        Source = 0,
        LifetimeColor = 1,
        LifetimeColors = 2,
    }

    public enum EMISSIONMODEC
    {
        /// <summary>
        /// Time is 0, so it is the default; Scripted is 1.
        /// </summary>
        Time = 0,
        Scripted = 1,
    }

    public enum EVENTBROADCASTC
    {
        Target = 0,
        EventListeners = 1,
        Both = 2,
    }

    public enum EVENTINHERITANCEC
    {
        User = 0,
        Particle = 1,
        Source = 2,
    }

    public enum EVENTTYPEC
    {
        Birth = 0,
        Death = 1,
        Collision = 2,
        Time = 3,
    }

    public enum INDIVIDUALTRANSITIONTYPEC
    {
        Inherit = 0,
        Linear = 1,
        EaseIn = 2,
        EaseOut = 3,
    }

    public enum LERPTYPEC
    {
        PositionColor = 0,
        Position = 1,
        Color = 2,
    }

    public enum MANIPULATORPROPERTYTRANSITIONC
    {
        None = 0,
        Lerp = 1,
        Linear = 2,
    }

    /// <summary>
    /// Values run from 0 to 13 without gaps, and None (0) is the default.
    /// </summary>
    public enum MANIPULATORPROPERTYTYPEC
    {
        None = 0,
        Color = 1,
        Velocity = 2,
        AdditiveVelocity = 3,
        Size = 4,
        Target = 5,
        Death = 6,
        Attractor = 7,
        Gravitational = 8,
        Repellent = 9,
        LifetimeColor = 10,
        Vortex = 11,
        MeshTarget = 12,
        SkinnedMeshTarget = 13,
    }

    public enum MANIPULATORSHAPEC
    {
        Sphere = 0,
        Box = 1,
    }

    public enum MANIPULATORTYPEC
    {
        None = 0,
        Attractor = 1,
        AttractorGravitational = 2,
        Repellent = 3,
        Property = 4,
        Combined = 5,
        Vortex = 6,
    }

    public enum MESHMODEC
    {
        Uv = 0,
        Vertex = 1,
    }

    public enum OVERFLOWMODEC
    {
        SourceTransform = 0,
        World = 1,
        SourcePoint = 2,
    }

    public delegate void OnPlaygroundParticle(PlaygroundEventParticle particle);

    public enum PIXELMODEC
    {
        Bilinear = 0,
        Pixel32 = 1,
    }

    /// <summary>
    /// Members form a 3 by 3 grid numbered row by row, so value = row * 3 + column: MiddleRight is
    /// 1 * 3 + 2 = 5.
    /// </summary>
    public enum PLAYGROUNDORIGINC
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
    }

    /// <summary>
    /// Eight members valued 0 to 7, with Custom last.
    /// </summary>
    public enum SORTINGC
    {
        Scrambled = 0,
        ScrambledLinear = 1,
        Burst = 2,
        Linear = 3,
        Reversed = 4,
        NearestNeighbor = 5,
        NearestNeighborReversed = 6,
        Custom = 7,
    }

    public enum SOURCEC
    {
        State = 0,
        Transform = 1,
        WorldObject = 2,
        SkinnedWorldObject = 3,
        Script = 4,
        Paint = 5,
        Projection = 6,
    }

    public enum SOURCESCATTERSPACEC
    {
        Local = 0,
        Global = 1,
    }

    public enum TARGETSORTINGC
    {
        Scrambled = 0,
        Linear = 1,
        Reversed = 2,
    }

    public enum TRANSITIONTYPEC
    {
        Linear = 0,
        EaseIn = 1,
        EaseOut = 2,
    }

    /// <summary>
    /// None is 0, so a zero-initialized field holds None.
    /// </summary>
    public enum TURBULENCETYPE
    {
        None = 0,
        Simplex = 1,
        Perlin = 2,
    }

    public enum VELOCITYBENDINGTYPEC
    {
        SourcePosition = 0,
        ParticleDeltaPosition = 1,
    }
}

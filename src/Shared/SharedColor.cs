namespace Seltalia.Shared
{
    /// <summary>
    /// An RGBA colour (0..1) the server can hold and synch without UnityEngine.Color.
    /// </summary>
    public struct SharedColor
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public SharedColor(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString()
        {
            return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }
}

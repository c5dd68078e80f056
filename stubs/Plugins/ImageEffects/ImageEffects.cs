// Stand-in for the camera image effects (the standard antialiasing and SSAO post effects and a glow effect):
// components that keep their settings and render nothing.
public class AntialiasingAsPostEffect : UnityEngine.MonoBehaviour
{
}

public class SSAOEffect : UnityEngine.MonoBehaviour
{
}

public class GlowEffect : UnityEngine.MonoBehaviour
{
}

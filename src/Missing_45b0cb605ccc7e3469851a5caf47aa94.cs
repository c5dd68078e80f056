/// <summary>
/// Empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
/// </summary>
public class Missing_45b0cb605ccc7e3469851a5caf47aa94 : UnityEngine.MonoBehaviour
{
}

/// <summary>
/// Empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
/// </summary>
public class Missing_78396926cbbfc4ac3b48fc5fc34a87d1 : UnityEngine.MonoBehaviour
{
}

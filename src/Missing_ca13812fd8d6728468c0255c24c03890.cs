/// <summary>
/// Empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
/// </summary>
public class Missing_ca13812fd8d6728468c0255c24c03890 : UnityEngine.MonoBehaviour
{
}

/// <summary>
/// Small value helpers.
/// </summary>
public static class ObjectUtils
{
    public static void Swap<T>(ref T a, ref T b)
    {
        T tmp = a;
        a = b;
        b = tmp;
    }
}

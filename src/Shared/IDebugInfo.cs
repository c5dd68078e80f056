/*
 * Debug hooks reporting an object's memory usage and creation time.
 */
namespace Seltalia.Shared{
public interface IDebugInfo
{    
    int _Debug_GetMemoryUsage();
    float _Debug_GetCreationTime();
}

}

/*
 * Closes LoggingBase over int, giving a non-generic Logging type.
 */
namespace Seltalia.Shared.LogSystem
{
    public class Logging : LoggingBase<int>
    {
    }
}

/*
 * Activity that yields one brain instruction per Perform call.
 */
namespace Seltalia.Shared{
public interface IActivityPerform
{
    BrainInstruction Perform();
}
}

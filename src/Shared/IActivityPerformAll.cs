/*
 * Activity that yields a sequence of brain instructions from PerformAll.
 */
using System.Collections.Generic;

namespace Seltalia.Shared{
public interface IActivityPerformAll
{
    IEnumerable<BrainInstruction> PerformAll();
}
}

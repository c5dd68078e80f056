/*
 * Abstract base for target-choosing skill components; it has no members and is marked with Once.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
  [Once]
  public abstract class SkillEntitySelector : SkillComponent
  {
  }
}

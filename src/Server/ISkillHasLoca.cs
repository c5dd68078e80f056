namespace Seltalia.Server{
using Seltalia.Shared;

/// <summary>
/// A skill component with a static GetLoca that describes it (RtsSkillItem looks it up by reflection).
/// </summary>
public interface ISkillHasLoca
{
}

/// <summary>
/// A skill entity filter that already decides about alive or dead targets, so Skill adds none of its own.
/// </summary>
public interface ISkillEntityFilterAliveOrDeadProvider
{
}

/// <summary>
/// An activity started with a parameter of type T (BrainInstruction.Start, Activity.Wait).
/// </summary>
public interface IActivityData<T> : IActivity
{
}

}

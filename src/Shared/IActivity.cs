/*
 * Brain activity with push and pop hooks, disposable and validatable.
 */
namespace Seltalia.Shared{
using System;

public interface IActivity : IDisposable, IValidatableObject
{
    IBrain Brain { get; }
    ActivityBrainData BrainData { get; }
    void OnPush();
    void OnPop();
}

}

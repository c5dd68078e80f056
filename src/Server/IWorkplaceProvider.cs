/*
 * Component that exposes the workplaces it provides as a sequence.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server{
public interface IWorkplaceProvider : IComponent,  IValidatableObject
{
    IEnumerable<Workplace> Workplaces { get; }
}

}

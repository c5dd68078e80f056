/*
 * Component supplying an integer parameter for a unit spawner list, tagged Once.
 */
using Seltalia.Shared;

namespace Seltalia.Server{
[Once]
public interface IUnitSpawnerListParameterSource : IComponent,IValidatableObject
{
    int GetParameter();
}

}

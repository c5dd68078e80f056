/*
 * Makes Updater usable as a component that exposes its owning entity.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
  public class ServerUpdater : Updater, IComponent, Seltalia.Shared.IValidatableObject
  {
    public Entity Entity { get; private set; }
  }
}

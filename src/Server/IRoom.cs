namespace Seltalia.Server{
using Seltalia.Shared;

/// <summary>
/// Marks the component that makes an entity a room of some kind (Hospital, Graveyard, ...).
/// </summary>
public interface IRoom : IComponent
{
}

/// <summary>
/// A room whose work is sped up by efficiency (upgraded walls, Barthas' motivation).
/// </summary>
public interface IRoomWithEfficiency : IRoom
{
}

}

/*
 * Declares a storage room: a room component with a float capacity, the tiles used for storage, and
 * a currency manager.
 */
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server{
public interface IRoomStorage : IComponent, IRoom, IValidatableObject
{

    float Capacity { get; }
    IEnumerable<Tile> StorageTiles{get;}
    CurrencyManagerBase CurrencyManager { get;}
}

}

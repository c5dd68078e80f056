/*
 * Registry where entities post and withdraw offers under a string key, then queried per key
 * through AllOffers.
 */
using Entity = Seltalia.Server.Entity;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public interface IWhiteboard
    {
        void Offer(string what, Entity who);
        void Remove(string what, Entity who);
        IEnumerable<Entity> AllOffers(string what);
    }
}

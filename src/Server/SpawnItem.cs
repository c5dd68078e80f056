/*
 * Ring-menu item whose click asks the owner's first throne room to spawn its monster type and
 * returns that result as the popup message.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SpawnItem : RingMenuItem
    {
        [Synch]
        [Constant]
        [Persist]
        private int monsterType;

        protected override LocaContext OnClickImpl(RingMenuProvider provider)
        {
            ThroneRoom tr = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();
            if (tr != null)
            {
                return tr.Spawn(monsterType);
            }
            return LocaContext.Null;
        }
    }
}

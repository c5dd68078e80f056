/*
 * Ring menu item whose only data is a constant, synchronised, persisted entity template that must
 * carry a Gimmick component.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class BuildGimmickItem : RingMenuItem
    {
        [NoSceneTemplatesAttribute, EvilRequireComponent(typeof(Gimmick)), SynchAttribute, ConstantAttribute, PersistAttribute]
        private EntityTemplate gimmick;

        public BuildGimmickItem()
        {
        }
    }
}

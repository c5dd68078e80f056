/*
 * Gives monster entities a persisted, synced horde name, name suffix, gender and heroic perk. When
 * an entity finishes creation with an unfixed name whose id ends in _v, OnEndCreate replaces it
 * with a fixed variant. It picks that variant with GetFixed, passing the fixed names of existing
 * HordeName components whose ids start with this id. Upgrading a monster copies its name to the
 * new entity.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server {
    public class HordeName : IMonsterUpgraded, IComponent, IComponentCreationCallback, IValidatableObject {
        #region construction

        public Entity Entity { get; private set; }

        #endregion

        #region core

        [Persist]
        [Synch]
        [Constant]
        public Loca.EntryV Name;

        [Hidden]
        [Persist]
        [Synch]
        Loca.Entry nameSuffix;

        [Constant]
        [Synch]
        [Persist]
        public GenderEn Gender;

        [Hidden]
        [Persist]
        [Synch]
        HeroicPerk heroicPerk;

        public Loca.Entry NameSuffix {
            get {
                return nameSuffix;
            }
            // The setters mark the value dirty for client sync; writing the backing field directly
            // would skip that.
            set {
                nameSuffix = value;
                NOMServer.Instance.SetDirty<Loca.Entry>(this, (ushort) 28051, value);
            }
        }

        public HeroicPerk HeroicPerk {
            get {
                return heroicPerk;
            }
            set {
                heroicPerk = value;
                NOMServer.Instance.SetDirty<HeroicPerk>(this, (ushort) 42873, value);
            }
        }

        #endregion

        public void OnEndCreate(bool isNewCreated) {
            if(!Name.IsFixed && !string.IsNullOrEmpty(Name.id) && Name.id.EndsWith("_v")) {
                Name = Name.GetFixed(World.CmpList<HordeName>().Where(SameHordeName).Select(np => np.Name));
            }
        }

        /// <summary>
        /// Matches only fixed names whose id begins with this component's id. For example, this id
        /// orc_v matches a fixed orc_v2 but not goblin_v1.
        /// </summary>
        bool SameHordeName(HordeName np) {
            if(!np.Name.IsFixed) {
                return false;
            }
            if(np.Name.id == null) {
                return false;
            }

            if(np.Name.id.StartsWith(Name.id) == false) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a HordeName to the target if it has none; only Name is copied.
        /// </summary>
        public void UpgradeMonsterTo(Entity e) {
            e.CmpOrAdd<HordeName>().Name = Name;
        }
    }
}

/*
 * Models a map sector as a polygon with an owner, an id, a unique id and a name, the fields marked
 * [Persist]. Assigning a different value through Owner raises OwnerChanged, unless the network
 * server exists and is shut down.
 */
using System.Runtime.CompilerServices;

using Seltalia.Internal.Server;

namespace Seltalia.Shared
{
    public class Sector
    {
        
        [Persist]
        public Seltalia.Polygon 
            sector;
        
        [Persist]
        public OwnerEn 
            owner = OwnerEn.NeutralPlayer16;

        public delegate void OwnerChangedEventHandler(Sector sector, OwnerEn newOwner);

        /// <summary>
        /// Stays -1 unless the four-argument constructor or a direct assignment sets it.
        /// </summary>
        [Persist]
        public int 
            id = -1;

        [Persist]
        public int 
            uniqueId = -1;

        [Persist]
        public string
            name;

        public Sector()
        {
            sector = new Seltalia.Polygon();
        }

        public Sector(Seltalia.Polygon polygon)
        {
            sector = polygon;
        }

        public Sector(Seltalia.Polygon polygon, string name, OwnerEn owner)
        {
            sector = polygon;
            this.name = name;
            this.owner = owner;
        }

        public Sector(Seltalia.Polygon polygon, string name, OwnerEn owner, int id)
        {
            sector = polygon;
            this.name = name;
            this.owner = owner;
            this.id = id;
        }


        /// <summary>
        /// Raises OwnerChanged only when the value changes; writing the owner field directly or
        /// passing an owner to a constructor raises nothing.
        /// </summary>
        public virtual OwnerEn Owner
        {
            get { return owner; }
            set
            {
                if(owner == value)
                    return;

                owner = value;
                OnOwnerChanged(value);
            }
        }

        private OwnerChangedEventHandler avs = null;
        public event OwnerChangedEventHandler OwnerChanged
        {
            // Synchronized accessors lock on this instance while subscribing or unsubscribing.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { avs += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { avs -= value; }
        }

        
        protected void OnOwnerChanged(OwnerEn newOwner)
        {
            // When no server instance exists, the event is still raised.
            if (NetworkServer.Instance != null && NetworkServer.Instance.IsShutdown)
                return;

            if (avs != null)
                avs(this, newOwner);
        }

        public bool IsPointInside(Pos point)
        {
            return sector.IsPointInside(point);
        }

        public override string ToString()
        {
            // Example: id 3 and name "North" give "[3] North".
            return string.Format("[{0}] {1}", id, name);
        }
    }
}

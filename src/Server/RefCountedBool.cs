/*
 * Reference-counted flag that reads true while at least one Increment is not yet matched by a
 * Decrement. The owner must call With to set the owning object, name and optional sync id before
 * the count changes. Crossing between zero and one raises OnActivated or OnDeactivated, keyed by
 * the flag's name, and marks the value dirty for network sync. Outside save-game scenes each
 * increment's cookie is recorded, so a Decrement is expected to hand back a cookie that was added.
 */
using Seltalia.Shared;
using System.Collections.Generic;
using Seltalia.Internal.Server;

namespace Seltalia.Server
{
    [Seltalia.Shared.ForwardSerializeTo("RefCount")]
    public class RefCountedBool
    {
        private IValidatableObject self;

        private string name;
        private int refCount;
        private ushort synchId;

        /// <summary>
        /// A new registrar is built on each access; the event key is the flag's name plus a suffix,
        /// so flags on one object need distinct names.
        /// </summary>
        public EventRegistrar OnActivated { get { return new EventRegistrar(self, name + ".OnActivated"); } }
        public EventRegistrar OnDeactivated { get { return new EventRegistrar(self, name + ".OnDeactivated"); } }

        public override string ToString()
        {
            return (refCount > 0 ? "True (RefCount = " : "False (RefCount = ") + refCount + ")";
        }

        public static implicit operator bool(RefCountedBool rcb)
        {
            return rcb.refCount > 0;
        }

        public RefCountedBool()
        {
            if (NetworkServer.Instance != null)
            {
                // In a save-game scene the cookie list is dropped, which turns cookie bookkeeping
                // off for this instance.
                if (NetworkServer.Instance.CurrentScene.IsSaveGame()) { cookies = null; }
            }
        }

        /// <summary>
        /// Returns this so the setup can be chained where the flag is created or exposed.
        /// </summary>
        public RefCountedBool With(IValidatableObject self, string name, ushort synchId = 0)
        {
            this.self = self;
            this.name = name;
            this.synchId = synchId;
            return this;
        }

        List<object> cookies = new List<object>();

        #region Modification

        public void IncDec(bool inc, object cookie = null)
        {
            if (inc) { Increment(cookie); }
            else { Decrement(cookie); }
        }

        public void Increment(object cookie = null)
        {
            LoggingBase<IComponent>.Assert(self != null, "Self==null. Forgot to set Self in the property accessor that returns this?");
            refCount++;
            // Events fire only on the transition: going from 0 to 1 raises OnActivated, a second
            // Increment to 2 raises nothing.
            if (refCount == 1)
            {
                OnActivated.Raise();
                SetDirty();
            }
            if (cookies != null)
            {
                cookies.Add(cookie);
            }
        }

        public void Decrement(object cookie = null)
        {
            LoggingBase<IComponent>.Assert(self != null, "Self==null. Forgot to set Self in the property accessor that returns this?");
            LoggingBase<IComponent>.Assert(refCount > 0, "Too many refCount--");
            // The count stays at zero or above, even when an unmatched Decrement trips the assert.
            if (refCount >0)
            {
                refCount--;
            }
            if (refCount == 0)
            {
                OnDeactivated.Raise();
                SetDirty();
            }

            if (cookies != null)
            {
                // Removes one matching entry; e.g. after Increment(a) twice, two Decrement(a)
                // calls succeed and a third one fails.
                if (!cookies.Remove(cookie))
                {
                    LoggingBase<IComponent>.Fail(self as IComponent, "Cookie '{0}' not found in RefCountedBool {1} of {2}", cookie, name, self);
                }
            }
        }

        #endregion

        void SetDirty()
        {
            // Sync id zero means the value is not synced; an owner that is neither component nor
            // entity is skipped as well.
            if (synchId != 0)
            {
                if (self is IComponent)
                {
                    NOMServer.Instance.SetDirty<RefCountedBool>((IComponent)self, synchId, this);
                }
                else if (self is Entity)
                {
                    NOMServer.Instance.SetDirty<RefCountedBool>((Entity)self, synchId, this);
                }
            }
        }
    }
}

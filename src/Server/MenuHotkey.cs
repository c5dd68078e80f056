/*
 * Component attaching a constant, synchronised hotkey id to an entity; its attributes require the
 * same entity to carry LocaName and RingMenuItem.
 */
using System;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [RPCTargetAttribute, EvilRequireComponent(typeof(LocaName)), EvilRequireComponent(typeof(RingMenuItem)), OnceAttribute]
    public class MenuHotkey : IComponent, Seltalia.Shared.IValidatableObject
    {
        [SynchAttribute, ConstantAttribute, PersistAttribute]
        String hotkeyId;

        public MenuHotkey()
        {
        }

        public Entity Entity { get; private set; }
    }
}

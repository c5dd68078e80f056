/*
 * Contract for a receiver of named custom audio events with an origin point, which registers
 * itself, reports its subscriptions and lists its AudioEventGroup entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public interface ICustomEventReceiver
    {
        void CheckForIllegalCustomEvents();

        void ReceiveEvent(string customEventName, Vector3 originPoint);

        bool SubscribesToEvent(string customEventName);

        void RegisterReceiver();

        void UnregisterReceiver();

        IList<AudioEventGroup> GetAllEvents();
    }
}

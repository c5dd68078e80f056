/*
 * Client view of a resurrection shrine. It keeps a static registry of enabled shrines, announces
 * each one through the Created event when it starts, and turns the synced finish time and duration
 * into a progress fraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class EvilShrineClient : EvilBehaviour
    {
        [SynchFromAttribute(0xB2C)]
        float timeResurrectionFinishes;

        [SynchFromAttribute(0x5768)]
        float totalResurrectionDuration;

        [SynchFromAttribute(0x6F90)]
        public GameObject CurrentlyResurrecting;

        [UnityEngine.SerializeField]
        Transform resurrectTransform;

        static public event Action<EvilShrineClient> Created;

        /// <summary>
        /// Holds shrines between enable and disable. AllFrom filters it lazily by the owner on each
        /// shrine's EntityReference.
        /// </summary>
        public static List<EvilShrineClient> All = new List<EvilShrineClient>();
        public static IEnumerable<EvilShrineClient> AllFrom(OwnerEn owner)
        {
            return All.Where(s=>s.GetComponent<EntityReference>().Owner == owner);
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            All.Add(this);
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            if (Created != null)
                Created(this);
        }

        protected override void OnEvilDisable()
        {
            All.Remove(this);
            base.OnEvilDisable();
        }

        public Transform ResurrectTransform
        {
            get
            {
                return resurrectTransform;
            }
        }

        public float Progress
        {
            get
            {
                // Progress is 1 - remaining / duration, with the duration floored at 1. Example:
                // duration 10, finish at 100 and server time 95 give 1 - 5/10 = 0.5. It is not
                // clamped, so it can fall below 0 early on and rises above 1 after the finish
                // time.
                return 1 - ((timeResurrectionFinishes - ServerTime.time) / Mathf.Max(totalResurrectionDuration, 1));
            }
        }
    }
}

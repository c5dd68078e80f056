/*
 * Serializable UnityEvent carrying the effect stage receiver and the skill event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [Serializable]
    public class UnityStageChangeEvent : UnityEvent<EffectStageReceiver, SkillEvent>
    {
    }
}

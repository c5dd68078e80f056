/*
 * Feeds synced animation ids into PlayMaker state machines. EvilAwake resolves each entry's FSM
 * string variable named animationId. Evaluate, run on each synch of id 947, sets that variable to
 * the entry's first listed id found in the synced array, or to null when none is found.
 */
using System;

using Seltalia;
using HutongGames.PlayMaker;


using UnityEngine;

namespace Seltalia.Client
{
    public class AnimationClient_WorkstationPlayMaker : EvilBehaviour
    {
        [Serializable]
        class Entry
        {
            [SerializeField]
            public PlayMakerFSM playMaker;

            [SerializeField]
            public string[] animationIds;

            [NonSerialized]
            public FsmString param;
        } 

        [SerializeField]
        Entry[] playmakerScripts;

        [NonSerialized]
        [SynchFromAttribute(947)]
        string[] animationIds;

        protected override void EvilAwake()
        {
            base.EvilAwake();

            for (int i = 0; i < playmakerScripts.Length; i++)
            {
                Assert(this, playmakerScripts[i].playMaker != null, "PlayMaker script is not set for entry {0}", i);
                // This lookup must run before Evaluate, which dereferences param for every entry.
                playmakerScripts[i].param = playmakerScripts[i].playMaker.FsmVariables.FindFsmString("animationId");
            }
        }

        [SynchFromAttribute(947)]
        void Evaluate()
        {
            for (int i = 0; i < playmakerScripts.Length; i++)
            {
                bool found = false;
                // The entry's own order decides the result: with entry ids dig, carry and synced
                // ids carry, dig, the variable becomes dig.
                for (int j = 0; j < playmakerScripts[i].animationIds.Length; j++)
                {
                    if (Array.IndexOf(animationIds, playmakerScripts[i].animationIds[j]) != -1)
                    {
                        found = true;
                        // The value is written only when it differs, so an unchanged id is not
                        // reassigned.
                        if (playmakerScripts[i].param.Value != playmakerScripts[i].animationIds[j])
                            playmakerScripts[i].param.Value = playmakerScripts[i].animationIds[j];
                        break;
                    }
                }
                if (!found && playmakerScripts[i].param.Value != null)
                    playmakerScripts[i].param.Value = null;
            }
        }
    }
}

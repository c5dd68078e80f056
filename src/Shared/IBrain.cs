/*
 * Brain that runs activities: it sets a new main activity, creates and removes a thought per
 * activity, handles brain instructions and work, and keeps a stack of ActivityInfo entries
 * alongside.
 */
using SeltaliaAsync;
using Priority_Queue;


namespace Seltalia.Shared {
    public interface IBrain : IValidatableObject{
        ITimer Timer {get;}
        void SetNewBrain(IActivity activity, object param);
        
        Thought CreateThought(IActivity activity);
        void RemoveThought(Thought thought);
        void RemoveEvent();
        void ResetBrain();
        
        bool thinking { get; set; }
        
        bool mainActivityEventDisabled{ get; }
        
        bool DoInvariantThoughts(IActivity upToThisActivity, bool removeDoWork, out bool skipToNextFrame);
        void HandleWork();
        bool HandleInstruction(BrainInstruction next, IActivity fromActivity, bool removeDoWork);
        
        bool IsPerforming(IActivity activity);
        void EvilLog(string text, params object[] param);
        Pair<IActivity, object> GetCurrentDefaultActivity();
        BrainImpl _editor_impl { get; }
        string ProfilingName { get; }
        
        // stack-wise activity stuff
        void PushActivityInfo(ActivityInfo i);
        /// <summary>
        /// PopActivityInfo removes the entry pushed last by PushActivityInfo, so pushes and pops
        /// must pair up.
        /// </summary>
        void PopActivityInfo();
        
        void OnPingPongActivity();
        
        void OnBrokenBrain();
    }
}

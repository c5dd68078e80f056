using System;
using System.Diagnostics;

namespace Seltalia.Shared
{
    /// <summary>
    /// The brain needs further instruction. This is how it describes to the Game Designer it wants command.
    /// </summary>
    [Serializable]
    public class BrainInstruction
    {
        /// <summary>
        /// A static switch shared by all instances; when on, each new instruction captures where it
        /// was created, at a cost on every construction.
        /// </summary>
        public static bool CreateStackTrace = false;
		/// <summary>
		/// Null unless CreateStackTrace was set when this instruction was built.
		/// </summary>
		public StackTrace DebugStackTrace = null;

        public enum Type
        {
            /// <summary>
            /// Ends the thinking until the next frame.
            /// </summary>
            NextFrame, 
            /// <summary>
            /// Ends the thinking.  Use this action to make the unit "go brain dead" 
            /// </summary>
            BrainDead, 
            /// <summary>
            /// Activates a different behaviour so that you're off to a new place.
            /// </summary>
            Start,
            /// <summary>
            /// Tell the brain that you're done with your current activity.
            /// </summary>
            Stop, 
            /// <summary>
            /// Tell the brain that you won't be done with your current activity.
            /// </summary>
            Abort, 
            /// <summary>
            /// Tell the brain to keep the current activity open but don't call the FSM's for a couple of seconds. 
            /// </summary>
            Wait 
        };

        /// <summary>
        /// Decides which of the fields below are filled: Start uses newActivity, param and onAbort;
        /// Stop and Abort use oldActivity; Wait uses time.
        /// </summary>
        public Type type;

        /// <summary>
        /// The number of seconds to wait for.
        /// </summary>
        public float time;

        public IActivity oldActivity;
        public IActivity newActivity;
        public object param;

        public BrainAbortAction onAbort;

        public BrainInstruction()
        {
			if(CreateStackTrace)
				DebugStackTrace = new StackTrace(1, true);
        }

        public static BrainInstruction NextFrame()
        {
            BrainInstruction op = new BrainInstruction();
            op.type = Type.NextFrame;
            return op;
        }

        public static BrainInstruction BrainDead()
        {
            BrainInstruction op = new BrainInstruction();
            op.type = Type.BrainDead;
            return op;
        }

        public static BrainInstruction Start(IActivity newActivity, object param, BrainAbortAction onAbort)
        {
            // Start requires an activity; param and onAbort may be null.
            LoggingBase<int>.Assert(newActivity != null, "Cannot Push null activity. Tell Dana.");

            BrainInstruction op = new BrainInstruction();
            op.type = Type.Start;
            op.newActivity = newActivity;
            op.param = param;
            op.onAbort = onAbort;
            return op;
        }

        public static BrainInstruction Stop(IActivity oldActivity)
        {
            BrainInstruction op = new BrainInstruction();
            op.type = Type.Stop;
            op.oldActivity = oldActivity;
            return op;
        }

        public static BrainInstruction Abort(IActivity oldActivity)
        {
            BrainInstruction op = new BrainInstruction();
            op.type = Type.Abort;
            op.oldActivity = oldActivity;
            return op;
        }

        public static BrainInstruction Wait(float time)
        {
            BrainInstruction op = new BrainInstruction();
            op.type = Type.Wait;
            op.time = time;
            return op;
        }

		public override string ToString()
		{
            switch (this.type)
            {
                case Type.Start:
                    // The param is appended only when it is set, for example "BrainInstruction:
                    // Start(activity, 5)".
                    return "BrainInstruction: " + this.type + "(" + this.newActivity + 
                        (this.param == null ? string.Empty : ", " + this.param) + ")";
                case Type.Stop:
                case Type.Abort:
                    return "BrainInstruction: " + this.type + "(" + this.oldActivity + ")";
                case Type.Wait:
                    return "BrainInstruction: Wait(" + this.time + ")";
            }
            // NextFrame and BrainDead carry no data and print only their type.
            return "BrainInstruction: " + this.type;
        }
    }
}

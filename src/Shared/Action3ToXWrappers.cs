/*
 * Adapters that let a callback with fewer parameters stand in where an Action<P1, P2, P3> is
 * needed: Call takes all three arguments and forwards only the leading ones to the stored
 * callback, CallFunction hands out a delegate bound to Call, and CallbackAsDelegate returns the
 * stored callback unchanged.
 */
using System;

namespace Seltalia.Shared
{
    public class Action3To2Wrapper<P1, P2, P3> : ActionXToXWrapper
    {
        Action<P1, P2> callback;

        public Action3To2Wrapper(Action<P1, P2> c) { callback = c; }
        
        public void Call(P1 p1, P2 p2, P3 p3)
        {
            callback(p1, p2);
        }

		public override Delegate CallbackAsDelegate
		{
			get { return callback; }
		}

		public override Delegate CallFunction
		{
			// Each read constructs a new delegate object over this instance's Call, while the
			// wrapper and its stored callback stay the same.
			get { return new Action<P1, P2, P3>(Call); }
		}
    }

    public class Action3To1Wrapper<P1, P2, P3> : ActionXToXWrapper
    {
        Action<P1> callback;

        public Action3To1Wrapper(Action<P1> c) { callback = c; }
        
        public void Call(P1 p1, P2 p2, P3 p3)
        {
            callback(p1);
        }

		public override Delegate CallbackAsDelegate
		{
			get { return callback; }
		}

		public override Delegate CallFunction
		{
			get { return new Action<P1, P2, P3>(Call); }
		}
    }

    public class Action3To0Wrapper<P1, P2, P3> : ActionXToXWrapper
    {
        Action callback;

        public Action3To0Wrapper(Action c) { callback = c; }

        public void Call(P1 p1, P2 p2, P3 p3)
        {
            callback();
        }

		public override Delegate CallbackAsDelegate
		{
			get { return callback; }
		}

		public override Delegate CallFunction
		{
			get { return new Action<P1, P2, P3>(Call); }
		}
    }
}

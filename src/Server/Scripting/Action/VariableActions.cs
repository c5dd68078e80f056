/*
 * Script actions that write script variables. They copy bool, int and float values from a source
 * variable, draw a random integer between two bounds, and apply integer arithmetic to two
 * variables. Each action reads its inputs through the ScriptActivity at perform time and writes
 * the result into a destination marked NoConstant.
 */
namespace Seltalia.Server.Scripting.Action
{
    using System.ComponentModel;

    using Seltalia.Shared;

    /// <summary>
    /// Set a bool variable to a specified value
    /// </summary>
    [Category("Variable")]
    public class SetBoolValue : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private BoolVariable source;

        [Persist]
        [NoConstant]
        [NoAllowNull]
        private BoolVariable destination;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            // The source is evaluated once per Perform, so later changes to it are not mirrored in
            // destination.
            var value = this.source.GetValue(parent);
            this.destination.SetValue(parent, value);
        }
    }

    /// <summary>
    /// Set a Int/MapId variable to a specified value
    /// </summary>
    [Category("Variable")]
    public class SetIntValue : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private IntVariable source;

        [Persist]
        [NoConstant]
        [NoAllowNull]
        private IntVariable destination;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var value = this.source.GetValue(parent);
            this.destination.SetValue(parent, value);
        }
    }

    /// <summary>
    /// Set a Int/MapId variable to a random value in a given interval
    /// </summary>
    [Category("Variable")]
    public class SetRandomIntValue : ScriptActionImmediate
    {
        /// <summary>
        /// With start 1 and end 3, the call below receives (1, 4). If RandomUtil.Next excludes its
        /// upper bound, as System.Random.Next does, the possible results are 1, 2 and 3. The
        /// default bounds of 0 and 0 become (0, 1).
        /// </summary>
        [Persist]
        private int intervalStart = 0;

        [Persist]
        private int intervalEnd = 0;

        [Persist]
        [NoConstant]
        [NoAllowNull]
        private IntVariable destination;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            // In C#'s default unchecked context, an intervalEnd of int.MaxValue wraps to
            // int.MinValue when one is added.
            this.destination.SetValue(parent, RandomUtil.Next(this.intervalStart, this.intervalEnd + 1));
        }
    }

    /// <summary>
    /// Basic mathematic operation with Integer.
    /// </summary>
    [Category("Variable")]
    public class IntOperation : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private IntVariable a;

        [Persist]
        private BinaryOperator op;

        [Persist]
        [NoAllowNull]
        private IntVariable b;

        [Persist]
        [NoConstant]
        [NoAllowNull]
        private IntVariable destination;

        /// <inheritdoc />
        public override void Perform(ScriptActivity parent)
        {
            var aVal = this.a.GetValue(parent);
            var bVal = this.b.GetValue(parent);

            // An operator outside the four cases matches nothing and leaves destination unchanged.
            switch (this.op)
            {
                case BinaryOperator.plus:
                    // Int arithmetic is unchecked by default in C#, so plus, minus and times wrap
                    // around on overflow.
                    this.destination.SetValue(parent, aVal + bVal);
                    break;
                case BinaryOperator.minus:
                    this.destination.SetValue(parent, aVal - bVal);
                    break;
                case BinaryOperator.times:
                    this.destination.SetValue(parent, aVal * bVal);
                    break;
                case BinaryOperator.dividedBy:
                    // Integer division truncates toward zero: 7 / 2 gives 3 and -7 / 2 gives -3. A
                    // b of 0 throws DivideByZeroException.
                    this.destination.SetValue(parent, aVal / bVal);
                    break;
            }
        }
    }

    /// <summary>
    /// Set a float variable to a specified value
    /// </summary>
    [Category("Variable")]
    public class SetFloatValue : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private FloatVariable source;

        [Persist]
        [NoConstant]
        [NoAllowNull]
        private FloatVariable destination;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            // As with the bool and int copies, the value is read once and written once.
            var value = this.source.GetValue(parent);
            this.destination.SetValue(parent, value);
        }
    }
}

/*
 * Marks a gimmick as a resting place. It holds a displacement priority, which FinalRestingPlace
 * reads from template defaults, and two synched flags.
 */
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class RestingPlace : IComponent
    {
        [Synch]
        [Persist]
        private bool showVisualization;

        [Persist]
        [Synch]
        private bool ready;

        [Persist]
        [Description("Higher priorities can displace lower priorities.")]
        public int Priority;

        public Entity Entity { get; private set; }

        public bool ShowVisualization {
            get {
                return this.showVisualization;
            }
            set
            {
                // Writes go through ServerUtils.Set instead of the field, as for the other synched
                // flag.
                ServerUtils.Set(this, 7314, ref this.showVisualization, value);
            }
        }

        public bool Ready {
            get {
                return this.ready;
            }
            set
            {
                ServerUtils.Set(this, 4494, ref this.ready, value);
            }
        }
    }
}

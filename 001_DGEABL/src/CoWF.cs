using System.Runtime.InteropServices;

namespace DG.EA.BL {
    /// <summary>
    /// Represents a workflow with queue management capabilities.
    /// </summary>
    [ProgId("CoWF_NET.CoWF")]
    public class CoWF {
        /// <summary>
        /// Null until Queues is first read; after that, every read returns this same instance.
        /// </summary>
        private CoQueues _objQueues;

        ~CoWF() {
        }

        /// <summary>
        /// Gets the queues associated with this workflow.
        /// </summary>
        public CoQueues Queues {
            get {
                if (_objQueues == null) {
                    _objQueues = new CoQueues();
                }
                return _objQueues;
            }
        }
    }
}

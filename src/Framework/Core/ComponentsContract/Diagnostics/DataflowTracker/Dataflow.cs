using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
    /// <summary>
    /// Represents a sequence of consecutive events (passing of checkpoints) of a single QUAREVIA Instrument Update.
    /// </summary>
    public sealed class Dataflow
    {
        /// <summary>
        /// The ID of the Dataflow that should be an UpdateId - client side QUAREVIA Instrument Update ID.
        /// </summary>
        public object Id { get; private set; }
        /// <summary>
        /// The list of pairs [passing checkpoint, passing time]; passing time is stored in UTC kind DateTime.
        /// </summary>
        public IList<KeyValuePair<DataflowCheckpoint, DateTime>> Checkpoints { get; private set; }

        /// <summary>
        /// The list is stored as passed, not copied, so later changes by the caller show through
        /// Checkpoints.
        /// </summary>
        public Dataflow(object dataflowId, IList<KeyValuePair<DataflowCheckpoint, DateTime>> checkpoints)
        {
            Id = dataflowId;
            Checkpoints = checkpoints;
        }
    }
}

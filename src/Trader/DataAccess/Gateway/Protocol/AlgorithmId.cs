/*
 * Two immutable identifier holders built only through static factories, which fix whether the
 * value came from this system or from outside. AlgorithmId also marks free-text descriptions and
 * offers a shared Empty instance, while MifidIIAlgorithmId carries just the string and its origin
 * flag.
 */
using System.Diagnostics;
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    [DebuggerDisplay("Id:{Id}, Description:{IsDescription}, QuareviaGenerated:{IsQuareviaGeneratedId}")]
    public class AlgorithmId
    {
        public string Id { get; private set; }

        public bool IsQuareviaGeneratedId { get; private set; }

        public static AlgorithmId Empty
        {
            get { return _empty; }
        }

        public bool IsDescription { get; private set; }

        /// <summary>
        /// True for the Empty instance and also for any factory-made id whose string is null or
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Id); }
        }

        private AlgorithmId(string id, bool isQuareviaGeneratedId)
        {
            Id = id;
            IsQuareviaGeneratedId = isQuareviaGeneratedId;
        }

        public static AlgorithmId CreateQuareviaGeneratedAlgorithmId(string id)
        {
            return new AlgorithmId(id, true);
        }

        public static AlgorithmId CreateQuareviaGeneratedAlgorithmDescription(string description)
        {
            // Carries the same origin flag as a generated id, so only IsDescription tells a
            // description apart from an id.
            return new AlgorithmId(description, true) { IsDescription = true };
        }

        public static AlgorithmId CreateExternalAlgorithmId(uint id)
        {
            // Formats with the invariant culture, so 42 always becomes "42" whatever the machine's
            // locale.
            return new AlgorithmId(id.ToString(CultureInfo.InvariantCulture), false);
        }

        /// <summary>
        /// Null id with the external flag, shared by every caller of Empty.
        /// </summary>
        private static readonly AlgorithmId _empty = new AlgorithmId(null, false);
    }

    [DebuggerDisplay("Id:{Id}, QuareviaGenerated:{IsQuareviaGeneratedId}")]
    public class MifidIIAlgorithmId
    {
        public string Id { get; private set; }

        public bool IsQuareviaGeneratedId { get; private set; }

        private MifidIIAlgorithmId(string id, bool isQuareviaGeneratedId)
        {
            Id = id;
            IsQuareviaGeneratedId = isQuareviaGeneratedId;
        }

        public static MifidIIAlgorithmId CreateQuareviaGeneratedAlgorithmId(string id)
        {
            return new MifidIIAlgorithmId(id, true);
        }

        public static MifidIIAlgorithmId CreateExternalAlgorithmId(string id)
        {
            return new MifidIIAlgorithmId(id.ToString(CultureInfo.InvariantCulture), false);
        }
    }
}

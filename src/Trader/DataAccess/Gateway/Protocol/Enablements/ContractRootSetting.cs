/*
 * Holds one contract root's position tracking type and whether speculation type is allowed. The
 * shared Default instance is the baseline: IsNotDefault compares a setting against it.
 */
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    public sealed class ContractRootSetting
    {
        public string ContractRootName;
        public PositionTrackingType PositionTrackingType;
        public bool SpeculationTypeAllowed;

        public ContractRootSetting(string contractRootName, PositionTrackingType positionTrackingType, bool speculationTypeAllowed)
        {
            ContractRootName = contractRootName;
            PositionTrackingType = positionTrackingType;
            SpeculationTypeAllowed = speculationTypeAllowed;
        }

        public bool IsNotDefault()
        {
            // Only the two flags are compared, and the name is ignored. For example, a
            // NetPosition, false setting named for any root returns false.
            return !((this.PositionTrackingType == Default.PositionTrackingType) 
                    && (this.SpeculationTypeAllowed == Default.SpeculationTypeAllowed));
        }

        public static readonly ContractRootSetting Default = new ContractRootSetting(string.Empty, PositionTrackingType.NetPosition, false);
    }
}

/*
 * Converts the application's four compound order kinds (Batch, OrderCancelsOrder,
 * OrderPlacesOrder, Spread) into the item type and the gateway protocol types. Each static method
 * is a self-contained switch, so the methods share no state and can be called in any order. Any
 * value outside the four named kinds throws QUAREVIAException instead of falling back to a
 * default.
 */
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway {

    /// <summary>
    /// Abstract with only static members, so it is never instantiated and callers go through the
    /// class name.
    /// </summary>
    public abstract class CompoundTypeConvertor {

        #region CompoundItemType

        /// <summary>
        /// Convert from CompoundOrderType to CompoundItemType.
        /// </summary>
        /// <param name="value"> Compound order type.</param>
        /// <returns>Compound item type.</returns>
        public static CompoundItemType GetCompoundItemType(CompoundOrderType value) {
            // Example: an integer cast such as (CompoundOrderType)99 matches no case and reaches
            // the default branch.
            switch (value) {
                case CompoundOrderType.Batch:
                    return CompoundItemType.BatchCompound;                
                case CompoundOrderType.OrderCancelsOrder:
                    return CompoundItemType.OCOCompound;               
                case CompoundOrderType.OrderPlacesOrder:
                    return CompoundItemType.OPOCompound;                
                case CompoundOrderType.Spread:
                    return CompoundItemType.SpreadCompound;                
                default:
                    // All three converters throw the same exception type with the same message, so
                    // the message alone does not show which conversion failed.
                    throw new QUAREVIAException("Unknown type of the compound order");
            }
        }

        #endregion

        #region PCO.Cotype

        /// <summary>
        /// Convert from CompoundOrderType to PCOCotype.
        /// </summary>
        /// <param name="value"> Compound order type.</param>
        /// <returns>PCOCotype.</returns>
        public static GatewayCompoundOrderType GetPCOTypeCotype(CompoundOrderType value) {
            // Batch maps to IndependentOfOneAnother, so batch members are sent without any link
            // between them.
            switch (value) {
                case CompoundOrderType.OrderCancelsOrder:
                    return GatewayCompoundOrderType.AtMostOneTriggered_OneCancelsOthers;
                case CompoundOrderType.OrderPlacesOrder:
                    return GatewayCompoundOrderType.ListOfConditionalOrders_OneTriggersPlacesOthers;
                case CompoundOrderType.Batch:
                    return GatewayCompoundOrderType.IndependentOfOneAnother;
                case CompoundOrderType.Spread:
                    return GatewayCompoundOrderType.SpreadOfOrders;
                default:
                    throw new QUAREVIAException("Unknown type of the compound order");
            }
        }

        #endregion

        #region MODCORDER.Cotype

        /// <summary>
        /// Convert from CompoundOrderType to MODCORDERCotype.
        /// </summary>
        /// <param name="value"> Compound order type.</param>
        /// <returns>MODCORDERCotype.</returns>
        public static GatewayCompoundOrderType GetMODCORDERTypeCotype(CompoundOrderType value) {
            // This mapping matches GetPCOTypeCotype case for case, but the two switches are
            // separate, so editing one leaves the other unchanged.
            switch (value) {
                case CompoundOrderType.OrderCancelsOrder:
                    return GatewayCompoundOrderType.AtMostOneTriggered_OneCancelsOthers;
                case CompoundOrderType.OrderPlacesOrder:
                    return GatewayCompoundOrderType.ListOfConditionalOrders_OneTriggersPlacesOthers;
                case CompoundOrderType.Batch:
                    return GatewayCompoundOrderType.IndependentOfOneAnother;
                case CompoundOrderType.Spread:
                    return GatewayCompoundOrderType.SpreadOfOrders;
                default:
                    throw new QUAREVIAException("Unknown type of the compound order");
            }
        }

        #endregion

    }
}

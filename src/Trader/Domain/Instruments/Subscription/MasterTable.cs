/*
 * Keeps contract and commodity master-table records in two dictionaries keyed by their numbers.
 * ApplyMasterTableDataResponse hands each item of a response to the item's visitor method, which
 * sends it to VisitContractData or VisitCommodityData. A record whose number is already present
 * replaces the earlier one. The lookups return null for unknown numbers. The dictionaries are not
 * locked.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	public sealed class MasterTable : IMasterTableDataVisitor {
		private readonly ILogger _logger;
		private readonly Dictionary<uint, IContractData> _contractMasterTable = new Dictionary<uint, IContractData>();
		private readonly Dictionary<uint, ICommodityData> _commodityMasterTable = new Dictionary<uint, ICommodityData>();

		internal MasterTable(ILogger logger) {
			_logger = logger;
		}

		internal void ApplyMasterTableDataResponse(DataAccess.DataServer.MasterTable.MasterTableDataResponse response) {
			if(_logger.IsDebugEnabled) {
				string message = string.Format("MasterTable: for Token {0} received {1} items.", response.Token, response.MasterTableData.Count);
				_logger.Debug(message);
			}
			foreach(IMasterTableData masterTableData in response.MasterTableData) {
				masterTableData.AcceptMasterTableDataVisitor(this);
			}
		}

		void IMasterTableDataVisitor.VisitContractData(IContractData contractData) {
			ICommonContractInfo contractInfo = contractData.CommonContractInfo;
			// Assigning through the indexer overwrites a duplicate contract number, where Add
			// would throw.
			_contractMasterTable[contractInfo.ContractNumber] = contractData;
			if(_logger.IsDebugEnabled) {
				string extraInfo = string.Empty;
				// Only the concrete ContractData type gets its suffix added to the log text. Other
				// IContractData implementations are logged without one.
				if(contractData is ContractData) {
					string symbolSuffix = contractInfo.SymbolSuffix;
					if(!string.IsNullOrEmpty(symbolSuffix)) {
						extraInfo = ", Suffix=" + symbolSuffix;
					}
				}
				string message = string.Format("MasterTable: add Contract #{0}, InvId {1}, Commodity# {2}{3}",
					contractInfo.ContractNumber, contractInfo.InvariantId, contractInfo.CommodityIndex, extraInfo);
				_logger.Debug(message);
			}
		}

		void IMasterTableDataVisitor.VisitCommodityData(ICommodityData commodityData) {
			ICommonCommodityInfo commodityInfo = commodityData.CommonCommodityInfo;
			_commodityMasterTable[commodityInfo.CommodityNumber] = commodityData;
			if(_logger.IsDebugEnabled) {
				string message = string.Format("MasterTable: add Commodity #{0}.", commodityInfo.CommodityNumber);
				_logger.Debug(message);
			}
		}

		internal ICommodityData LookupCommodity(uint index) {
			ICommodityData commodityData;
			// On a miss, TryGetValue leaves the out value null, so callers of both lookups must
			// check for null.
			_commodityMasterTable.TryGetValue(index, out commodityData);
			return commodityData;
		}

		internal IContractData LookupContract(uint cnum) {
			IContractData contractData;
			_contractMasterTable.TryGetValue(cnum, out contractData);
			return contractData;
		}
	}
}

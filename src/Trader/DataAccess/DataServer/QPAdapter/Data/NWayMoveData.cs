using System.Collections.Generic;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	/// <summary>
	/// An n-way move of contract numbers: each contract of the chain takes the number of the one before it.
	/// </summary>
	public sealed class NWayMoveData
	{
		public NWayMoveData(List<uint> contractNumberChain)
		{
			// The list is kept, not copied, so later changes by the caller show here. Order
			// matters: each number takes the place of the one before it.
			ContractNumberChain = contractNumberChain;
		}

		public List<uint> ContractNumberChain { get; private set; }

		public override string ToString()
		{
			return new ToStringUtility(typeof(NWayMoveData)).Append("ContractNumberChain", string.Join(",", ContractNumberChain)).ToString();
		}
	}
}

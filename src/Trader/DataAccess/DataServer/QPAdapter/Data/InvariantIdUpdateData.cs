using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	/// <summary>
	/// The invariant id the data server gives a contract number (0: none given).
	/// </summary>
	public sealed class InvariantIdUpdateData
	{
		/// <summary>
		/// The invariant id is a signed int here, while CommonContractInfo holds it as uint.
		/// </summary>
		public InvariantIdUpdateData(uint contractNumber, int invariantId)
		{
			ContractNumber = contractNumber;
			InvariantId = invariantId;
		}

		public uint ContractNumber { get; private set; }
		public int InvariantId { get; private set; }

		public bool IsValid
		{
			// Only zero means none given; a negative id still counts as valid.
			get { return InvariantId != 0; }
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(InvariantIdUpdateData)).Append("ContractNumber", ContractNumber).Append("InvariantId", InvariantId).ToString();
		}
	}
}

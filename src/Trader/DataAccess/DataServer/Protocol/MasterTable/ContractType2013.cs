namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	///<summary>
	/// Type of the contract.
	///</summary>
	internal enum ContractType
	{
		/// <summary>
		/// Values are implicit from 0, so Equity is 1 and SyntheticSpread is 10.
		/// </summary>
		ContractTypeUnknown = 0    , /*!< Unknown contract type.  */

		ContractTypeEquity,          /*!< Equity contract type.  */
		ContractTypeVolumeFXCash,    /*!< Volume Forex - Have Volume.  */
		ContractTypeFXCash,          /*!< Non Volume Forex - do not have  volume.  */
		ContractTypeFuture,          /*!< Future contract type. */
		ContractTypeFullOption,      /*!< Option contract type.  */
		ContractTypeStudyCash,	   /*!< Study (For now Indexes) - do not have a bid or ask.  */
		ContractTypeExpired,		   /*!< An expired contract */
		ContractTypeCD,			   /*!< Certificate of Deposit (CD) */
		ContractTypeBond,            /*!< Bond (Fixed Income) */
		ContractTypeSyntheticSpread, /*!< Synthetic Spread */
								   
		/// <summary>
		/// Count of the real types, which is 11. It must stay last to remain one past the final
		/// type.
		/// </summary>
		ContractTypeNumTypes
	}
}

namespace QUAREVIA.Trader.DataAccess.Gateway
{
	using Protocol;

	/// <summary>
	/// Defines a common behavior of gateway commands which corresponds to gateway requests and responses.
	/// </summary>
	/// <remarks>
	/// Commands contain request specific data object and corresponding response data.
	/// 
	/// Command can dispatch response and returns a boolean value whether it is the final response or not.
	/// </remarks>
	public interface IGatewayCommand
	{
		/// <summary>
		/// The request to send for this command. Once DispatchResponse returns true, no further
		/// responses belong to this command.
		/// </summary>
		IGatewayRequest GetRequestMessage();

		/// <summary>
		/// Dispatches response that corresponds to the command
		/// </summary>
		/// <param name="response">The response to dispatch</param>
		/// <returns>If the command is complete then method returns true.</returns>
		bool DispatchResponse(IGatewayResponse response);
	}
}

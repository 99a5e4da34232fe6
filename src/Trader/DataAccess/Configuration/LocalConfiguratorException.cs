namespace QUAREVIA.Trader.DataAccess.Configuration
{
	using System;
	using QUAREVIA.Framework.Domain.DataContract.Exceptions;

	/// <summary>
	/// A local configuration storage could not be read or written.
	/// </summary>
	[Serializable]
	public class LocalConfiguratorException : QUAREVIAException
	{
		public LocalConfiguratorException( string message )
			: base( message )
		{
		}

		/// <summary>
		/// Keeps the failure of the underlying read or write as the inner exception.
		/// </summary>
		public LocalConfiguratorException( string message, Exception innerException )
			: base( message, innerException )
		{
		}
	}
}

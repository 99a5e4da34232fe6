namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// A data server message bound to a request by its token. A finalizing one is the last answer to its request.
	/// </summary>
	public abstract class BaseDataServerData : IDataServerData
	{
		protected BaseDataServerData(uint token)
		{
			Token = token;
		}

		public uint Token { get; private set; }

		/// <summary>
		/// True by default, so a message ends its request unless a subclass, such as
		/// MasterTableDataResponse, overrides this.
		/// </summary>
		public virtual bool IsFinalizingResponse
		{
			get { return true; }
		}

		public abstract void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor);
	}
}

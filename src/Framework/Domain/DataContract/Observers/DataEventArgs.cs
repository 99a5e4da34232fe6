/*
 * Event arguments carrying one value of any type, fixed when they are built.
 */
using System;

namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public class DataEventArgs<TData> : EventArgs
	{
		public DataEventArgs(TData data)
		{
			Data = data;
		}

		public TData Data { get; private set; }
	}
}

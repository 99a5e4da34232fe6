/*
 * Event data that carries either the instrument the event concerns or the exception that the event
 * reports.
 */
using System;
using QUAREVIA.Trader.Core.Events;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	public abstract class InstrumentEventArgs : QUAREVIAEventArgs
	{
		private readonly IInstrument _instrument;
		#region Constructors

		public InstrumentEventArgs(IInstrument instrument)
		{
			_instrument = instrument;
		}

		public InstrumentEventArgs(Exception exception)
			: base(exception)
		{ }
		#endregion Constructors

		#region Properties

		/// <summary>
		/// The base class's CheckValid runs before the instrument is returned.
		/// </summary>
		public IInstrument Instrument { get { CheckValid(); return _instrument; } }

		#endregion Properties
	}
}

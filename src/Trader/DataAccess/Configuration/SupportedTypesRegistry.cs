using System.Collections.Generic;
using System;

namespace QUAREVIA.Trader.DataAccess.Configuration
{
	/// <summary>
	/// The LocalConfiguratorImpl constructor reads this list, so types added afterwards don't reach
	/// that instance.
	/// </summary>
	public static class SupportedTypesRegistry
	{
		public static void AddConfigurableType( Type configurabeType )
		{
			_registeredTypes.AddLast( configurabeType );
		}

		public static IEnumerable<Type> GetRegisteredTypes()
		{
			return _registeredTypes;
		}

		private static readonly LinkedList<Type> _registeredTypes = new LinkedList<Type>();
	}
}

/*
 * Undefined is zero, so an unset PriceType field reads as Undefined.
 */
namespace QUAREVIA.Framework.Domain.Data
{
	// from RExInterface.h
	public enum PriceType
	{
		Undefined = 0,
		Ask = 65,
		Bid = 66
	}
}

namespace QUAREVIA.Trader.DataAccess.DataServer.Price
{
	/// <summary>
	/// Value n means a 10^-n multiplier. TenMinusThree is 3, so x0.001.
	/// </summary>
	public enum DecimalPriceScale
	{
        None = 0, //x1.0000 
		TenMinusOne, //x0.1000
		TenMinusTwo, //x0.01
		TenMinusThree, //x0.001
		TenMinusFour, //x0.0001
		TenMinusFive, //x0.00001
		TenMinusSix, //x0.000001
		TenMinusSeven //x0.0000001
	}
}

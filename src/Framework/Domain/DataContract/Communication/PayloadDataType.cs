namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
	/// <summary>
	/// Value 3 is skipped and Undefined is -1, so default(PayloadDataType) is LegacyPacket, not
	/// Undefined.
	/// </summary>
	public enum PayloadDataType : int
	{
		Undefined = -1, // NehalemAPI
		LegacyPacket = 0, // DataWarehouse, NehalemMetricAPI
		PackedBinary = 1, // TcpServPacketSerialization, CepPacket
		TcpServPacket = 2, // NehalemAPI
		String = 4, // Uniqe string packet, CompoundDecimal (CSP library; now depracted)
		IHEPacket = 5 // .NET 2.0 packet IHE, only Number types; no arrays
	}
}

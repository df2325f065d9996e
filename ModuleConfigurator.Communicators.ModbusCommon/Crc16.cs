namespace ModuleConfigurator.Communicators.ModbusCommon
{
	/// <summary>
	/// CRC-16/MODBUS of a frame. High is the byte sent first (the CRC's low-order byte), Low the
	/// byte sent last.
	/// </summary>
	public struct Crc16
	{
		public byte High { get; private set; }

		public byte Low { get; private set; }

		public static Crc16 Calculate(byte[] data, int length)
		{
			ushort crc = 0xFFFF;
			for (var i = 0; i < length; i++)
			{
				crc ^= data[i];
				for (var bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
			}
			return new Crc16 { High = (byte)crc, Low = (byte)(crc >> 8) };
		}
	}
}

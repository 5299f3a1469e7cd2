using HMI.DataHandling;

namespace HMI.Variables
{
	/// <summary>
	/// Makes the address object for a device's address format; DataSharingAddress is the one kind.
	/// </summary>
	public static class AddressFactory
	{
		public static RegisterAddress CreateAddress(string format, string address, DataType dataType)
		{
			return new DataSharingAddress(address, dataType);
		}
	}
}

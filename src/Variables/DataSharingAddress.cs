/*
 * Address type that accepts any text as valid and offers no offset arithmetic, since offset
 * calculation returns null.
 */
using HMI.DataHandling;

namespace HMI.Variables
{
	public class DataSharingAddress : RegisterAddress
	{
		public DataSharingAddress(string address, DataType dataType) : base(address, dataType)
		{
		}

		public override bool IsValid()
		{
			return true;
		}

		public override RegisterAddress CalculateNewAddressWithOffset(int offset)
		{
			return null;
		}
	}
}

/*
 * Internal pairing of a message name with its byte channel number.
 */
namespace Transport
{
	internal struct CRCMessageEntry
	{
		public string name;

		public byte channel;
	}
}

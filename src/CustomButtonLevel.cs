/*
 * Numeric account levels: admin through domain each take one low bit, while mailuser uses the
 * upper four bits.
 */
namespace psa9dumpagent
{
	public enum CustomButtonLevel
	{
		admin = 0x01,
		reseller = 0x02,
		client = 0x04,
		domain = 0x08,
		mailuser = 0xF0
	}
};

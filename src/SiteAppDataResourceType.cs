/*
 * The kinds of resource a site application record can reference.
 */
namespace psa9dumpagent
{
	public enum SiteAppDataResourceType
	{
		database = 0,
		dbuser = 1,
		custom_button = 2
	}
}

/*
 * Plain data holders for one installed site application: its package description, its parameters
 * and its linked resources. Two helpers pick out resource ids by resource type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace psa9dumpagent
{
	public class SiteAppDataResource
	{
		public SiteAppDataResourceType type;
		public String res_id;
		public String res_param_1;
	}

	public class SiteAppPackage
	{
		public String name;
		public String version;
		public String release;
		public String categories;
		public String description;
		public String access_level;
		public String integrated;
		public String package_type;
		public String paramId;
	}

	public class SiteAppData
	{
		public String id;
		public String dom_id;
		public String dom_type;
		public String app_release;
		public String install_prefix;
		public String htdocs_directory;
		/// <summary>
		/// Both collections start out empty, so the helpers below work before any resource has been
		/// added.
		/// </summary>
		public Dictionary<String, String> parameters = new Dictionary<string, string>();
		public List<SiteAppDataResource> resources = new List<SiteAppDataResource>();
		public SiteAppPackage package;

		/// <summary>
		/// Returns the res_id of each database-type resource in list order, including any
		/// duplicates. With no such resource the array is empty.
		/// </summary>
		public String[] GetDatabaseResources()
		{
			List<String> dbid = new List<string>();
			foreach (SiteAppDataResource r in resources)
			{
				if (r.type == SiteAppDataResourceType.database)
					dbid.Add(r.res_id);
			}
			return dbid.ToArray();
		}

		/// <summary>
		/// Same scan as GetDatabaseResources, but it keeps custom_button resources.
		/// </summary>
		public String[] GetCustomButtonResources()
		{
			List<String> dbid = new List<string>();
			foreach (SiteAppDataResource r in resources)
			{
				if (r.type == SiteAppDataResourceType.custom_button)
					dbid.Add(r.res_id);
			}
			return dbid.ToArray();
		}
	};
}

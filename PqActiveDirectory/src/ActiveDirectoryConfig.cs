using System;
using System.Collections;

namespace PqActiveDirectory
{
	public class ActiveDirectoryConfig
	{
		#region Constructors
		public ActiveDirectoryConfig ()
		{ }
		#endregion

		#region Insert Functions

		/// <summary>
		/// context names the container that receives the new entry, and nothing is written to the
		/// directory until CommitChanges runs.
		/// </summary>
		public bool Add(string context,string spn,string machineName)
		{
			try
			{
				string url = "LDAP://"+context;
				System.DirectoryServices.DirectoryEntry dsEntry = new System.DirectoryServices.DirectoryEntry(url);
				// The machine name becomes the relative name of the new child entry, the spn its service principal name.
				System.DirectoryServices.DirectoryEntry machine = dsEntry.Children.Add("CN="+machineName, "Computer");
				machine.Properties["objectClass"].Value = "Computer";
				machine.Properties["servicePrincipalName"].Value = spn;
				machine.CommitChanges();
				machine.Dispose();
				dsEntry.Dispose();
			}
			catch(Exception excp)
			{
				throw excp;
			}
			return true;
		}

		#endregion

		#region Delete Functions

		public bool Remove(string removeObject)
		{
			try
			{
				string url = "LDAP://"+removeObject;
				System.DirectoryServices.DirectoryEntry dsEntry = new System.DirectoryServices.DirectoryEntry(url);
				// The entry is removed through its parent's child collection. If the object does
				// not exist, the call throws.
				dsEntry.Parent.Children.Remove(dsEntry);
			}
			catch(Exception excp)
			{
				throw excp;
			}
			return true;
		}
		#endregion

		#region Helper Functions
		// Checks for domain services, returns true if available, else false.
		public static bool IsDsEnabled()
		{
			try
		 {
			 using (System.DirectoryServices.DirectoryEntry root = new System.DirectoryServices.DirectoryEntry())
			 {
				 root.Path = "LDAP://rootDSE";
				 // Reading SchemaClassName forces a bind to rootDSE. Any failure there is turned
				 // into false instead of an exception.
				 string schemaClassName = root.SchemaClassName;
			 }
		 }
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Search Functions
		/// <summary>
		/// matchingMachines must be non-null. Passing null for notMatchingMachines skips the second
		/// query. Both lists receive DirectoryEntry objects that the caller is left holding.
		/// </summary>
		public bool Search(string context,string spn,string operatingSystem,string operatingSystemVersion,string name,ref ArrayList matchingMachines,ref ArrayList notMatchingMachines)
		{
			string url = "LDAP://";
			url +=context;			
			try
			{
				System.DirectoryServices.DirectoryEntry dsEntry = new System.DirectoryServices.DirectoryEntry(url);
				System.DirectoryServices.DirectorySearcher ds = new System.DirectoryServices.DirectorySearcher(dsEntry);
				// A nonzero PageSize makes FindAll fetch results page by page.
				ds.PageSize=1050;
				string filter = CreateFilter(spn,false,operatingSystem,false,operatingSystemVersion,false,name,false);
				ds.Filter = filter;
				ds.PropertiesToLoad.Add("servicePrincipalName");
				ds.PropertiesToLoad.Add("name");
				System.DirectoryServices.SearchResultCollection results = ds.FindAll();
				System.DirectoryServices.DirectoryEntry deEntry = null;
				foreach(System.DirectoryServices.SearchResult searchResult in results)
				{
					deEntry = searchResult.GetDirectoryEntry();
					matchingMachines.Add(deEntry);
				}
				results.Dispose();
				dsEntry.Dispose();
				if(notMatchingMachines != null)
				{
					dsEntry = new System.DirectoryServices.DirectoryEntry(url);
					ds = new System.DirectoryServices.DirectorySearcher(dsEntry);
					ds.PageSize=1050;
					// Only spn, operatingSystem and operatingSystemVersion are negated, each
					// clause on its own, and name stays a positive match. Given spn "A",
					// operatingSystem "B" and name "pc1", the filter becomes
					// (&(objectClass=computer)(!(serviceprincipalname=A))(!(operatingSystem=B))(name=pc1)).
					// That filter returns computers that fail every given criterion, not those
					// that fail any one of them.
					filter = CreateFilter(spn,true,operatingSystem,true,operatingSystemVersion,true,name,false);
					ds.Filter=filter;
					System.DirectoryServices.SearchResultCollection remainResults = ds.FindAll();
					foreach(System.DirectoryServices.SearchResult searchResult in remainResults)
					{
						deEntry = searchResult.GetDirectoryEntry();
						notMatchingMachines.Add(deEntry);
					}
					remainResults.Dispose();
					dsEntry.Dispose();
				}
			}
			catch(Exception excp)
			{
				throw excp;
			}
			return true;
		}

		/// <summary>
		/// Each non-null argument adds one equality clause, wrapped in (! ) when its flag is set.
		/// For example, only operatingSystem "X" with its flag set gives
		/// (&amp;(objectClass=computer)(!(operatingSystem=X))), and all-null arguments give
		/// (&amp;(objectClass=computer)).
		/// </summary>
		private string CreateFilter(string spn,bool excludeSpecificSpn,string operatingSystem, bool excludeSpecificOperatingSystem, string operatingSystemVersion, bool excludeSpecificOSVersion,string name,bool excludeSpecificName)
		{
			string filterItem = null;
			string filter = "(&(objectClass=computer)";
			if(spn != null)
			{
				filterItem = "(serviceprincipalname="+spn+")";
				if(excludeSpecificSpn)
				{
					filterItem ="(!"+filterItem+")";
				}
			}
			// Appending a null filterItem adds nothing, so a skipped criterion leaves the filter
			// unchanged. Resetting it afterwards keeps one clause from leaking into the next.
			filter += filterItem;
			filterItem = null;
			if(operatingSystem != null)
			{
				filterItem = "(operatingSystem="+operatingSystem+")";
				if(excludeSpecificOperatingSystem)
				{
					filterItem ="(!"+filterItem+")";
				}
			}
			filter += filterItem;
			filterItem = null;
			if(operatingSystemVersion != null)
			{
				filterItem = "(operatingSystemVersion="+operatingSystemVersion+")";
				if(excludeSpecificOSVersion)
				{
					filterItem ="(!"+filterItem+")";
				}
			}
			filter += filterItem;
			filterItem = null;
			if(name != null)
			{
				filterItem = "(name="+name+")";
				if(excludeSpecificName)
				{
					filterItem ="(!"+filterItem+")";
				}
			}
			filter += filterItem;
			filter += ")";
			return filter;
		}
		#endregion
	}

}

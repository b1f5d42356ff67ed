/*
 * Exercises the directory library against a live directory by adding, searching and removing
 * computer entries under one computers container, then comparing the entry names that come back.
 * Search fills lists of entries, so a helper turns each list into a sorted, space-separated name
 * string that does not depend on the order the directory returns them in.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using PqActiveDirectory;
using Xunit;

namespace Tests
{
	// Runs against the directory that stubs/directory/start.sh starts.
	public class ActiveDirectoryConfigTests
	{
		private const string Computers = "localhost/ou=Computers,dc=example,dc=com";
		private readonly ActiveDirectoryConfig mConfig = new ActiveDirectoryConfig();

		private static string Names(ArrayList entries)
		{
			ArrayList names = new ArrayList();
			foreach (DirectoryEntry entry in entries)
				names.Add(entry.Name);
			// Sorting ignores case, so the expected strings stay the same whichever order the
			// directory returns the entries in.
			names.Sort(StringComparer.OrdinalIgnoreCase);
			return string.Join(" ", names.ToArray());
		}

		private ArrayList SearchBySpnAndName(string spn, string name)
		{
			ArrayList matching = new ArrayList();
			// Only matching entries are wanted here, so no list is handed in for the non-matching
			// ones.
			ArrayList notMatching = null;
			Assert.True(mConfig.Search(Computers, spn, null, null, name, ref matching, ref notMatching));
			return matching;
		}

		[Fact]
		public void IsDsEnabledWhenTheDirectoryAnswers()
		{
			Assert.True(ActiveDirectoryConfig.IsDsEnabled());
		}

		[Fact]
		public void AddedComputerIsFoundUntilRemoved()
		{
			Assert.True(mConfig.Add(Computers, "HOST/test-pc", "test-pc"));
			Assert.Equal("cn=test-pc", Names(SearchBySpnAndName("HOST/test-pc", "test-pc")));
			// The path puts the computer's relative name in front of the container, after the
			// server name.
			Assert.True(mConfig.Remove("localhost/CN=test-pc,ou=Computers,dc=example,dc=com"));
			// A search by name alone that finds nothing shows the entry is really gone, not just
			// missing its service name.
			Assert.Empty(SearchBySpnAndName(null, "test-pc"));
		}

		[Fact]
		public void SearchSortsComputersByOperatingSystem()
		{
			ArrayList matching = new ArrayList();
			ArrayList notMatching = new ArrayList();
			// The expected split assumes the directory holds pc1 with this operating system and
			// pc2 and pc3 without it.
			Assert.True(mConfig.Search(Computers, null, "Windows 10", null, null, ref matching, ref notMatching));
			Assert.Equal("cn=pc1", Names(matching));
			Assert.Equal("cn=pc2 cn=pc3", Names(notMatching));
		}

		[Fact]
		public void AddOfAnExistingNameAndRemoveOfAMissingEntryThrow()
		{
			Assert.ThrowsAny<Exception>(() => mConfig.Add(Computers, "HOST/pc1", "pc1"));
			Assert.ThrowsAny<Exception>(() => mConfig.Remove("localhost/CN=missing-pc,ou=Computers,dc=example,dc=com"));
		}
	}
}

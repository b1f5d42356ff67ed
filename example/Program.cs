using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using PqActiveDirectory;
using PqConfigGenerator;

namespace Example
{
	// The README's example: calls both libraries as their callers would.
	// Usage: VARIABLES GENERIC COUNT [CONTAINER OS]
	class Program
	{
		static void Main(string[] args)
		{
			ConfigGenerator generator = new ConfigGenerator(args[0], args[1]);
			int count = Convert.ToInt32(args[2]);
			for (int number = 1; number <= count; number++)
			{
				string specificConfig = Path.GetFileName(args[1]) + "." + number;
				Console.WriteLine(specificConfig + ": " + generator.Generate(specificConfig));
			}
			if (args.Length < 5)
				return;

			string container = args[3];
			// The computer's own path: its relative name goes in front of the container's name, after any server.
			string computer = container.Insert(container.IndexOf('/') + 1, "CN=example-pc,");
			ActiveDirectoryConfig config = new ActiveDirectoryConfig();
			Console.WriteLine("IsDsEnabled: " + ActiveDirectoryConfig.IsDsEnabled());
			Console.WriteLine("Add: " + config.Add(container, "HOST/example-pc", "example-pc"));
			ArrayList matching = new ArrayList();
			ArrayList notMatching = new ArrayList();
			config.Search(container, null, args[4], null, null, ref matching, ref notMatching);
			foreach (DirectoryEntry entry in matching)
				Console.WriteLine("matching: " + entry.Path);
			foreach (DirectoryEntry entry in notMatching)
				Console.WriteLine("not matching: " + entry.Path);
			Console.WriteLine("Remove: " + config.Remove(computer));
		}
	}
}

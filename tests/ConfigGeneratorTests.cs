/*
 * Checks the config generator by writing a variables file and a generic template into a fresh
 * temporary folder, generating numbered specific files from them and reading the results back. The
 * constructor creates the folder and Dispose deletes it with its contents, and xUnit builds a new
 * instance for each test, so no test sees another's files.
 */
using System;
using System.IO;
using PqConfigGenerator;
using Xunit;

namespace Tests
{
	public class ConfigGeneratorTests : IDisposable
	{
		private readonly string mFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public ConfigGeneratorTests()
		{
			Directory.CreateDirectory(mFolder);
		}

		public void Dispose()
		{
			Directory.Delete(mFolder, true);
		}

		private ConfigGenerator Generator(string variables, string generic)
		{
			File.WriteAllText(Path.Combine(mFolder, "variables.xml"), variables);
			File.WriteAllText(Path.Combine(mFolder, "generic.cfg"), generic);
			return new ConfigGenerator(Path.Combine(mFolder, "variables.xml"), Path.Combine(mFolder, "generic.cfg"));
		}

		private string Generate(ConfigGenerator generator, int number)
		{
			string specific = Path.Combine(mFolder, "specific." + number);
			Assert.True(generator.Generate(specific));
			return File.ReadAllText(specific);
		}

		[Fact]
		public void GenerateStepsEachVariableByItsIncrement()
		{
			ConfigGenerator generator = Generator(
				"<Variables>\n" +
				"  <Port Value=\"\" Increment=\"10\">8000</Port>\n" +
				"  <Rack Value=\"\" Increment=\"1\" TotalInGroup=\"2\">1</Rack>\n" +
				"  <Start Date=\"\" Increment=\"60\">2020-01-02 03:04:05</Start>\n" +
				"  <Host String=\"\">server</Host>\n" +
				"</Variables>\n",
				"address=<Host/>:<Port/>\nrack=<Rack/>\nstart=<Start/>\n");
			// Rack has TotalInGroup 2, so it holds 1 for files 1 and 2 and only then steps by 1 to
			// 2 for file 3.
			int[] racks = { 1, 1, 2 };
			for (int number = 1; number <= 3; number++)
			{
				// The expected time is formatted with the current culture, as Convert.ToString
				// does; file 3 adds 120 seconds, giving 03:06:05.
				string start = Convert.ToString(new DateTime(2020, 1, 2, 3, 4, 5).AddSeconds((number - 1) * 60));
				// Port steps by 10 per file, so file 3 expects 8020, and every line, including the
				// last, ends in Environment.NewLine.
				Assert.Equal(
					"address=server:" + (8000 + (number - 1) * 10) + Environment.NewLine +
					"rack=" + racks[number - 1] + Environment.NewLine +
					"start=" + start + Environment.NewLine,
					Generate(generator, number));
			}
		}

		[Fact]
		public void ResetNumbersTheNextFileOneAgain()
		{
			ConfigGenerator generator = Generator("<Variables><Port Value=\"\" Increment=\"1\">5</Port></Variables>", "<Port/>");
			Generate(generator, 1);
			Generate(generator, 2);
			// After Reset, the next file counts as the first again, so Port goes back to its start
			// value 5.
			generator.Reset();
			Assert.Equal("5" + Environment.NewLine, Generate(generator, 1));
		}

		/// <summary>
		/// Each case is a variable with no kind attribute, an unknown attribute, two kinds at once,
		/// or an increment on a string, and each should make Generate return false rather than
		/// throw.
		/// </summary>
		[Theory]
		[InlineData("<Variables><Port>1</Port></Variables>")]
		[InlineData("<Variables><Port Colour=\"\">1</Port></Variables>")]
		[InlineData("<Variables><Port Value=\"\" Date=\"\">1</Port></Variables>")]
		[InlineData("<Variables><Host String=\"\" Increment=\"1\">a</Host></Variables>")]
		public void GenerateRefusesAVariablesFileItCannotUse(string variables)
		{
			ConfigGenerator generator = Generator(variables, "<Port/> <Host/>");
			Assert.False(generator.Generate(Path.Combine(mFolder, "specific.1")));
		}
	}
}

using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Diagnostics;

namespace PqConfigGenerator
{
	public class ConfigGenerator
	{
        public ConfigGenerator(string xmlVariablesFile,string genericConfig)
        {
            mTotalFilesGenerated = 0;
            mXmlVariablesFile = xmlVariablesFile;
            mGenericConfig = genericConfig;

        }
		private bool ReadXmlVariables(string xmlVariablesFile,ref ListDictionary configVariables)
		{
			ConfigVariable configVariable = new ConfigVariable();
			bool settingsAllowed = false;
			XmlTextReader reader = null;

			try
			{
				reader = new XmlTextReader(xmlVariablesFile);
				while(reader.Read()) 
				{
					// Discard unnecessary things
					switch (reader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							configVariable.mVariableName = reader.Name;
							// Attributes of variables come before value so we know what to do with it

							if (!reader.HasAttributes) 
							{
								if (settingsAllowed)
								{
									// Var name but no attributes for it when it should of had it... 
									return false;
								}
							}
							ConfigVariable newVariableSettings = new ConfigVariable();
							// Look up what attributes this variable wants
							while(reader.MoveToNextAttribute()) 
							{
								bool bType = false;
								bool bIncrement = false;
								bool bTotalInGroup = false;

								switch(reader.Name)
								{
									case "Value":
										bType = true;
										newVariableSettings.mType = VariableType.Value;
										break;

									case "Date":
										bType = true;
										newVariableSettings.mType = VariableType.Date;
                                        break;

                                    case "String":
                                        bType = true;
                                        newVariableSettings.mType = VariableType.String;
                                        break;

									case "Increment":
										bIncrement = true;
										newVariableSettings.mIncrement = System.Convert.ToDouble(reader.Value);
										break;
									case "TotalInGroup":
										bTotalInGroup = true;
										newVariableSettings.mTotalInGroup = System.Convert.ToInt32(reader.Value);
										break;
									default:
										// Attribute type which wasn't in our list ... 
										return false;
								}

								if (! UpdateVariable(ref configVariable,
									newVariableSettings,
									bType,
									bIncrement,
									bTotalInGroup) )
								{
									// Trying to specify a setting which already existed ... tut tut
									return false;
								}
							}
							settingsAllowed = true;
							break;

						case System.Xml.XmlNodeType.Text:
							// Trim any tabs/spaces/returns from the value string as we don't want it!
							string trimVariableString = reader.Value.Trim();
							// Finished with current variable add its value and attributes to our list
							configVariables.Add(configVariable,
								trimVariableString);

							// Now reset the configVariable
							configVariable = new ConfigVariable();

							break;

						default:
							break;	
					}
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return true;
		}

		private bool CreateSpecificConfig (
			ListDictionary configVariables,
			int currentFileNumber, 
			string genericConfig,
			string specificConfig)
		{
			StreamReader genericConfigFile = null;
			StreamWriter newConfigFile = null;

			try
			{
				// Open the latest config file and the specific pq one we want
				genericConfigFile = new StreamReader(genericConfig);
				newConfigFile = new StreamWriter(specificConfig,false);
				string currentLine = null;	

				// Modify the variables as needed first (Could be changed depending on number of variable files we needed to generate)
				ListDictionary changedVariables = new ListDictionary();
				if (!ChangeVariables (currentFileNumber,configVariables,ref changedVariables))
					return false;

				while ((currentLine = genericConfigFile.ReadLine()) != null)
				{
					// Check to see if this line contains any of our variables, if so
					// abstract it out and replace it with its new value inside to temp buffer...
					IDictionaryEnumerator myEnumerator = changedVariables.GetEnumerator();
					// If we have previously modified the line then use the modified one as we probably
					// have more that one variable on it!
					while (myEnumerator.MoveNext())
					{	
						DictionaryEntry entry = (DictionaryEntry)myEnumerator.Current;
						// Create new string with variable replaced with its new value
						ConfigVariable variable = (ConfigVariable)entry.Key;
						currentLine = currentLine.Replace("<" + variable.mVariableName + "/>",(string)entry.Value);
					}
					// Write this line out to our new config file
					newConfigFile.WriteLine(currentLine);
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				if (genericConfigFile != null)
					genericConfigFile.Close();
				if (newConfigFile != null)
					newConfigFile.Close();
			}
			return true;
		}

		public bool Generate(string specificConfig)
		{
			// Before anything increment the total number of config files
			// we have generated. Its essential this occurs before all
			// operations ...
			mTotalFilesGenerated += 1;

			try
			{
				ListDictionary configVariables = new ListDictionary();

				// Read xml config variables file
				if (!ReadXmlVariables(mXmlVariablesFile,ref configVariables))
					return false;

				// Create the specific configuration and return success for createSpecificConfig...
				return CreateSpecificConfig(configVariables,
					mTotalFilesGenerated,
					mGenericConfig,specificConfig);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		public void Reset()
		{
			mTotalFilesGenerated = 0;
		}
        
		private bool UpdateVariable(ref ConfigVariable configVariable,
			ConfigVariable newVariableSettings,
			bool bType,
			bool bIncrement,
			bool bTotalInGroup)
		{
			// Update the configVariable given the new settings for it
			if (bType)
			{
				if (configVariable.mType == VariableType.Invalid)
				{
					configVariable.mType = newVariableSettings.mType;
				}
				else
				{
					return false;
				}
			}
			if (bIncrement)
			{
				if (configVariable.mIncrement == -1.0)
				{
					configVariable.mIncrement = newVariableSettings.mIncrement;
				}
				else
				{
					return false;
				}
			}
			if (bTotalInGroup)
			{
				if (configVariable.mTotalInGroup == -1)
				{
					configVariable.mTotalInGroup = newVariableSettings.mTotalInGroup;
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		private bool ChangeVariables(int currentFileNumber,
			ListDictionary variables,
			ref ListDictionary changedVariables)
		{
			IDictionaryEnumerator enumerator = variables.GetEnumerator();
			while (enumerator.MoveNext()) 
			{
				DictionaryEntry entry = (DictionaryEntry)enumerator.Current;
				ConfigVariable cVar = (ConfigVariable)entry.Key;
				int currentGroupNumber = 1;
				bool bGroup = false;

				// Check to see if we have been given a group value ...
				if (cVar.mTotalInGroup != -1 && cVar.mTotalInGroup != 0)
				{
                    Trace.Assert(currentFileNumber != 0, "currentFileNumber is zero");
					currentGroupNumber = (currentFileNumber-1) / cVar.mTotalInGroup;
					currentGroupNumber++; // Must come here otherwise (1-1) / 2 = 0 and we want a group number of 1 for (1-1)/2
					bGroup = true;
				}

                Trace.Assert(currentGroupNumber != 0, "currentGroupNumber is zero");
				int timesIncremented = currentGroupNumber - 1; // Minus one since are using currentFileNumber for group (which starts 1)
				string newValue = (string) entry.Value;
				if (cVar.mIncrement !=-1 && cVar.mIncrement != 0)
				{
					// If we have been given a group then don't use the file number to
					// determine how many times we have incremented our variable...
					if (!bGroup)
					{
                        Trace.Assert(currentFileNumber != 0, "currentFileNumber is zero");
						timesIncremented = currentFileNumber-1;
					}

					// Read in value and increment it...
					switch(cVar.mType)
					{
						case(VariableType.Value):
							double doubleValue = System.Convert.ToDouble(entry.Value);
							doubleValue += timesIncremented * cVar.mIncrement;
							newValue = System.Convert.ToString(doubleValue);
							break;

						case(VariableType.String):
							// Cannot increment these at this stage ... maybe later.
							return false;
						case(VariableType.Date):
							DateTime dateValue = System.Convert.ToDateTime(entry.Value);
							dateValue = dateValue.AddSeconds(timesIncremented * cVar.mIncrement);
							newValue = System.Convert.ToString(dateValue);
							break;

						default:
							return false;	
					}
				}
				changedVariables.Add(cVar,newValue);
			}
			return true;
		}

		private int mTotalFilesGenerated;
		private string mXmlVariablesFile;
		private string mGenericConfig;
	}

	public class ConfigVariable
	{
		public ConfigVariable()
		{
			mVariableName = null;
			mType = VariableType.Invalid;
			mIncrement = -1;
			mTotalInGroup = -1;
		}

		public ConfigVariable(string variableName,
			VariableType type,
			double increment,
			int groupCount)
		{
			mVariableName = variableName;
			mType = type;
			mIncrement = increment;
			mTotalInGroup = groupCount;
		}

		public static bool operator == (ConfigVariable first, ConfigVariable second)
		{
			if (first.mVariableName == second.mVariableName &&
				first.mType == second.mType &&
				first.mIncrement == second.mIncrement &&
				first.mTotalInGroup == second.mTotalInGroup)
				return true;
			else
				return false;
		}
		public static bool operator != (ConfigVariable first, ConfigVariable second)
		{
			return !(first==second);
		}
		public override bool Equals(object o)
		{
			return this==(ConfigVariable)o;
		}

		public static bool Equals(object first,object second)
		{
			return (ConfigVariable)first==(ConfigVariable)second;
		}

		public override int GetHashCode() 
		{
			return mVariableName.GetHashCode ();
		}

		public string mVariableName;
		public VariableType mType;
		public double mIncrement;
		public int mTotalInGroup;
    }

	public enum VariableType
	{
		Value=0,
		Date=1,
        String=2,
		Invalid=3
	}
}

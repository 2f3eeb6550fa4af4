/*
 * Turns command-line arguments into switches, each with the arguments that follow it, and can read
 * the arguments from a file named after -cmdline. Scriptable holds named OperationParam options
 * that read "name" or "name:value" tokens from a ScriptItem. Its first parameter can be a group
 * name matched against Scriptable.Name. The typed getters turn any lookup or cast failure into
 * CmdLineParameterException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utils
{
	public class CmdLineItem
	{
		public string name;
		public List<string> @params = new List<string>();
	}

	public class CmdLineWrapper
	{
		private const char LONG_DASH = (char)0x2013;
		public string ErrorDetails { get; set; }

		/// <summary>
		/// Only a first argument of -cmdline or /cmdline, followed by a path, triggers file
		/// reading. The file's tokens then replace the whole array, so any arguments after the path
		/// are dropped.
		/// </summary>
		public virtual ERetcode Parse(ref string[] args)
		{
			if (args.Length >= 2)
			{
				if (args[0].Equals("-cmdline", StringComparison.InvariantCultureIgnoreCase)
					|| args[0].Equals("/cmdline", StringComparison.InvariantCultureIgnoreCase))
				{
					try
					{
						args = ReadArgs(LongFile.ReadAllText(args[1]));
					}
					catch (Exception e)
					{
						ErrorDetails = e.ToString();
						return ERetcode.rc_InvalidParameter;
					}
				}
			}

			return Parse(args);
		}

		/// <summary>
		/// Switches start with '-', '/' or U+2013 and are at least two characters long. Arguments
		/// that follow become that switch's parameters: "-a x y /b" gives a[x, y] and b[]. Results
		/// are appended to the existing switch list, and repeated names are stored separately, so
		/// GetSwitch returns the first one.
		/// </summary>
		public virtual ERetcode Parse(string[] args)
		{
			ErrorDetails = "";
			for (int i = 0; i < args.Length; i++)
			{
				string at = args[i];

				if (at.Length < 2 || at[0] != '-' && at[0] != '/' && at[0] != LONG_DASH)
				{
					ErrorDetails = "Invalid command line parameter: \"" + at + "\"";
					return ERetcode.rc_InvalidParameter;
				}

				var it = new CmdLineItem { name = at.Substring(1) };
				_switсhes.Add(it);

				for (int i2 = i + 1; i2 < args.Length; i2++)
				{
					at = args[i2];

					if (at.Length > 0 && (at[0] == '-' || at[0] == '/' || at[0] == LONG_DASH))
						break;

					it.@params.Add(at);
					// Advancing i here keeps the outer loop from treating consumed parameters as
					// switches.
					i++;
				}
			}

			return ERetcode.rc_Ok;
		}

		private void Clear()
		{
			_switсhes.Clear();
		}

		private bool IsEmpty()
		{
			return _switсhes.IsNullOrEmpty();
		}

		/// <summary>
		/// Adds the value to an existing switch of that name, or creates the switch if there is
		/// none.
		/// </summary>
		public void AddSwitch(string name, string value)
		{
			var it = GetSwitch(name);
			if (it == null)
				_switсhes.Add(it = new CmdLineItem { name = name });
			it.@params.Add(value);
		}

		public bool HasSwitch(string str)
		{
			return GetSwitch(str) != null;
		}

		public CmdLineItem GetSwitch(string name)
		{
			return _switсhes.Find(x => x.name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Returns def when the switch is missing or the index is out of range.
		/// </summary>
		public string GetParams(string name, int index, string def)
		{
			var it = GetSwitch(name);
			if (it == null || index < 0 || index >= it.@params.Count)
				return def;

			return it.@params[index];
		}

		public int GetParamsCount(string name)
		{
			var it = GetSwitch(name);
			return it?.@params.Count ?? 0;
		}

		public ERetcode DeleteSwitch(CmdLineItem item)
		{
			int index = _switсhes.FindIndex(x => x.name.Equals(item.name, StringComparison.InvariantCultureIgnoreCase));
			if (index == -1)
				return ERetcode.rc_ItemNotFound;
			_switсhes.RemoveAt(index);
			return ERetcode.rc_Ok;
		}

		public ERetcode DeleteSwitch(string name)
		{
			int index = _switсhes.FindIndex(x => x.name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
			if (index == -1)
				return ERetcode.rc_ItemNotFound;
			_switсhes.RemoveAt(index);
			return ERetcode.rc_Ok;
		}

		public List<CmdLineItem> Switches => _switсhes;

		protected List<CmdLineItem> _switсhes = new List<CmdLineItem>();


		/// <summary>
		/// Splits text on whitespace outside quotes. A backslash escapes a quote or another
		/// backslash, but is kept literally before any other character, so a\b stays a\b. The
		/// HasCurrent flag lets "" produce an empty argument. QuoteChar holds the previous
		/// character, so a quote that reopens quoting right after a closing quote is kept: "x""y"
		/// yields x"y.
		/// </summary>
		public string[] ReadArgs(string argsString)
		{
			List<string> Output = new List<string>();
			StringBuilder CurrentArg = new StringBuilder();
			bool Escaping = false;
			bool InQuotes = false;
			bool HasCurrent = false;
			Char? QuoteChar = null;

			for (int i = 0; i < argsString.Length; i++)
			{
				char c = argsString[i];
				if (c == '\\' && !Escaping)
					Escaping = true;
				else if (c == '\\' & Escaping)
				{
					CurrentArg.Append(c);
					Escaping = false;
				}
				else if (c == '"' && !Escaping)
				{
					InQuotes = !InQuotes;
					HasCurrent = true;

					if (InQuotes && QuoteChar == '"')
						CurrentArg.Append(c);
				}
				else if (c == '"' & Escaping)
				{
					CurrentArg.Append(c);
					Escaping = false;
				}
				else if (char.IsWhiteSpace(c) && !InQuotes)
				{
					if (Escaping)
					{
						CurrentArg.Append('\\');
						Escaping = false;
					}

					if (CurrentArg.Length > 0 || HasCurrent)
					{
						Output.Add(CurrentArg.ToString());
					}

					CurrentArg.Clear();
					HasCurrent = false;
				}
				else
				{
					if (Escaping)
					{
						CurrentArg.Append('\\');
						Escaping = false;
					}

					CurrentArg.Append(c);
				}
				QuoteChar = c;
			}

			if (Escaping)
				CurrentArg.Append('\\');
			if (CurrentArg.Length > 0 || HasCurrent)
			{
				Output.Add(CurrentArg.ToString());
			}

			return Output.ToArray();
		}
	}

	/// <summary>
	/// Thrown by the Scriptable getters when a parameter is missing or holds a value of another
	/// type.
	/// </summary>
	public class CmdLineParameterException : Exception
	{
		public CmdLineParameterException() { }
		public CmdLineParameterException(string message) : base(message) { }
		public CmdLineParameterException(string message, Exception inner) : base(message, inner) { }
	}



	public abstract class Scriptable
	{
		public abstract string Name { get; protected set; }
		protected Dictionary<string, OperationParam> paramsDict = new Dictionary<string, OperationParam>();

		/// <summary>
		/// Each parameter after the optional group name is offered to every option in dictionary
		/// order, and the first option whose Get returns true takes it. For Name "copy" with params
		/// [copy, bogus], the result is true and the warning gains a tab, In switch "copy":
		/// "bogus". Unknown parameters never make the result false.
		/// </summary>
		public bool FromScriptItem(ScriptItem scriptItem, bool hasGroupName = true, StringBuilder warning = null)
		{
			if (hasGroupName && !scriptItem.GetGroupName().Equals(Name, StringComparison.InvariantCultureIgnoreCase))
				return false;

			string badParams = null;
			for (int i = hasGroupName ? 1 : 0; i < scriptItem.@params.Count; i++)
			{
				string p = scriptItem.@params[i];
				bool found = false;
				foreach (var ip in paramsDict)
				{
					if (ip.Value.Get(ip.Key, p))
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					if (warning != null)
					{
						if (badParams == null)
							badParams = "\tIn switch \"" + Name + "\": " + "\"" + p + "\"";
						else
							badParams += ", \"" + p + "\"";
					}
				}
			}

			if (badParams != null)
			{
				if (warning != null)
				{
					if (warning.Length != 0)
						warning.Append("\n");
					warning.Append(badParams);
				}
			}

			return true;
		}

		public string GetUsage()
		{
			string usage = "";

			foreach (var it in paramsDict)
			{
				if (it.Value.silent)
					continue;
				usage += "\t" + it.Key + ": " + it.Value.descr;
				// A description ending in "~!" gets a period after it.
				if (it.Value.descr.EndsWith("~!"))
					usage += ".\n";
				else
					usage += "\n";
			}

			return usage;
		}

		public static string FormattedBool_NoYes(bool cond)
		{
			// The current choice is wrapped in ~? ~!, so true gives "no, ~?yes~!".
			return cond ? "no, ~?yes~!" : "~?no~!, yes";
		}


		public void AddBool(string name, bool def, string descr)
		{
			var cxx = new List<Tuple<string, int>> { new Tuple<string, int>("yes", 1), new Tuple<string, int>("no", 0) };
			paramsDict.Add(name, new OperationParam(def, def, descr) { choice = cxx });
		}

		public void AddString(string name, string def, string descr)
		{
			paramsDict.Add(name, new OperationParam(def, def, descr));
		}

		public void AddStrings(string name, string descr)
		{
			// The value starts as an empty list, and each "name:x" token appends x to it.
			paramsDict.Add(name, new OperationParam(new List<string>(), null, descr));
		}

		public void AddInt(string name, int def, string descr)
		{
			paramsDict.Add(name, new OperationParam(def, def, descr));
		}

		public void AddFloat(string name, decimal def, string descr)
		{
			paramsDict.Add(name, new OperationParam(def, def, descr));
		}

		/// <summary>
		/// For an int default found in the list, the matching ~[label]~ becomes ~?label~! and the
		/// other brackets are stripped. For example, "~[fast]~, ~[safe]~" with the default mapped
		/// to "safe" gives "fast, ~?safe~!".
		/// </summary>
		public void AddChoice(string name, List<Tuple<string, int>> lst, object def, string descr)
		{
			if (def.GetType() == typeof(int))
			{
				var f = lst.Find(x => x.Item2 == (int)def);
				if (f != null)
				{
					descr = descr.Replace("~[" + f.Item1 + "]~", "~?" + f.Item1 + "~!").Replace("~[", "").Replace("]~", "");
				}
			}
			paramsDict.Add(name, new OperationParam(def, def, descr) { choice = lst });
		}

		public string GetString(string name)
		{
			try
			{
				return (string)paramsDict[name].value;
			}
			catch
			{
				throw new CmdLineParameterException("Syntax error in parameter \"" + name + "\"");
			}
		}

		public List<string> GetStrings(string name)
		{
			try
			{
				return (List<string>)paramsDict[name].value;
			}
			catch
			{
				throw new CmdLineParameterException("Syntax error in parameter \"" + name + "\"");
			}
		}

		public bool GetBool(string name)
		{
			try
			{
				return (bool)paramsDict[name].value;
			}
			catch
			{
				throw new CmdLineParameterException("Syntax error in parameter \"" + name + "\"");
			}
		}

		public int GetInt(string name)
		{
			try
			{
				return (int)paramsDict[name].value;
			}
			catch
			{
				throw new CmdLineParameterException("Syntax error in parameter \"" + name + "\"");
			}
		}

		public decimal GetFloat(string name)
		{
			try
			{
				return (decimal)paramsDict[name].value;
			}
			catch
			{
				throw new CmdLineParameterException("Syntax error in parameter \"" + name + "\"");
			}
		}

		public bool IsParamsEmpty()
		{
			return paramsDict.IsNullOrEmpty();
		}
	}
	public class ScriptItem : CmdLineItem
	{
		/// <summary>
		/// The new item shares the same params list object as the source item.
		/// </summary>
		public static ScriptItem FromCmdLineItem(CmdLineItem c)
		{
			if (c == null)
				return null;
			return new ScriptItem { name = c.name, @params = c.@params };
		}

		/// <summary>
		/// Falls back to the item's name when it has no parameters.
		/// </summary>
		public string GetGroupName()
		{
			if (@params.IsNullOrEmpty())
				return name;
			return @params[0];
		}
	}


	public class OperationParam
	{
		public bool silent;
		public List<Tuple<string, int>> choice; // list of choice/actual value
		public object value;
		public object defValue;
		public string descr;


		public OperationParam(object value, object defValue, string descr)
		{
			this.value = value;
			this.defValue = defValue;
			this.descr = descr;
		}


		/// <summary>
		/// A bare name sets the value to true. Otherwise "name:" must prefix the token, and
		/// surrounding quotes are stripped from what follows. Once the name matches, the result is
		/// true even when the value cannot be parsed. For an int option, "level:abc" keeps the
		/// default while "level:3" sets 3.
		/// </summary>
		public bool Get(string name, string from)
		{
			if (name.Equals(from, StringComparison.InvariantCultureIgnoreCase))
			{
				value = true;
				return true;
			}

			name += ":";
			if (!from.StartsWith(name, StringComparison.InvariantCultureIgnoreCase))
				return false;
			from = from.Substring(name.Length);
			if (from.StartsWith("\"") && from.EndsWith("\""))
				from = from.Substring(1, from.Length - 2);

			// 1. if there's a list of choices then we do look up by name
			if (choice != null)
			{
				var f = choice.Find(x => x.Item1.Equals(from, StringComparison.InvariantCultureIgnoreCase));
				// Bool choices map the found Item2 to true when nonzero; other text is read as a
				// number, non zero = true, and anything else reverts to the default.
				if (defValue.GetType() == typeof(bool)) // it's choice of boolean
					value = (f != null) ? f.Item2 != 0 : int.TryParse(from, out int n) ? n != 0 : defValue;
				else // just int
					value = f?.Item2 ?? defValue;
				return true;
			}

			// 2. it's not a choice :( Is it a list of strings?
			if (value.GetType() == typeof(List<string>))
			{
				((List<string>)value).Add(from);
				return true;
			}

			// 3. it's one string :)
			if (defValue.GetType() == typeof(string))
			{
				value = from;
				return true;
			}

			// 4. it's int => parse integer argument
			if (defValue.GetType() == typeof(int))
			{
				value = int.TryParse(from, out int i) ? i : defValue;
				return true;
			}

			// 5. it's bool => parse integer argument non zero = true
			if (defValue.GetType() == typeof(bool))
			{
				value = int.TryParse(from, out int i) ? i!=0 : defValue;
				return true;
			}

			// 6. it's decimal => parse decimal argument
			if (defValue.GetType() == typeof(decimal))
			{
				value = decimal.TryParse(from, out decimal i) ? i : defValue;
				return true;
			}

			// A recognized name whose default has none of these types leaves the value unchanged.
			return true;
		}
	}
}

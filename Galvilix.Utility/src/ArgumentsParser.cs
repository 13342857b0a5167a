using System;
using System.Collections.Specialized;

namespace Galvilix.Utility
{
	/// <summary>
	/// Reads a command line of the form "-name value", "--name value" or "-name=value". A name with
	/// no value after it is a switch and reads as true. Names are compared ignoring case.
	/// </summary>
	public class ArgumentsParser
	{
		private HybridDictionary mArguments;

		public ArgumentsParser(string[] args)
		{
			mArguments = Parse(args);
		}

		/// <summary>
		/// The value given for name, "True" for a switch, null when the name is not given.
		/// </summary>
		public string this[string name]
		{
			get
			{
				object value = mArguments[name];
				return value == null ? null : value.ToString();
			}
		}

		/// <summary>
		/// Name to value (a string, or the bool true for a switch).
		/// </summary>
		public static HybridDictionary Parse(string[] args)
		{
			HybridDictionary arguments = new HybridDictionary(true);
			string name = null;
			foreach (string arg in args)
			{
				if (arg.StartsWith("-"))
				{
					name = arg.TrimStart('-');
					int equals = name.IndexOf('=');
					if (equals >= 0)
					{
						arguments[name.Substring(0, equals)] = name.Substring(equals + 1);
						name = null;
					}
					else
						arguments[name] = true;
				}
				else if (name != null)
				{
					arguments[name] = arg;
					name = null;
				}
			}
			return arguments;
		}
	}
}

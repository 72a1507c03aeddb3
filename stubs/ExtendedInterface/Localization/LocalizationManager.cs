// Stand-in for the outside UI library's localization manager (ExtendedInterface): reads each
// string from the embedded resources of the class that asks for it.
using System;
using System.Collections;
using System.Resources;

namespace ExtendedInterface.Localization
{
	public class LocalizationManager
	{
		static readonly LocalizationManager inst = new LocalizationManager();
		readonly Hashtable managers = new Hashtable();

		public static LocalizationManager Inst
		{
			get { return inst; }
		}

		/// <summary>
		/// Reads key from the resources embedded under type's full name; a missing key throws.
		/// </summary>
		public string GetString(Type type, string key)
		{
			ResourceManager rm;
			lock (managers)
			{
				rm = (ResourceManager)managers[type];
				if (rm == null)
				{
					rm = new ResourceManager(type);
					managers[type] = rm;
				}
			}
			string str = rm.GetString(key);
			if (str == null)
				throw new MissingManifestResourceException("Resource string '" + key + "' of " + type.FullName + " is missing.");
			return str;
		}

		public string Format(Type type, string key, params object[] args)
		{
			return string.Format(GetString(type, key), args);
		}

		/// <summary>
		/// The same text as Format, prefixed with the name of the titler it concerns.
		/// </summary>
		public string FormatP(Type type, string name, string key, params object[] args)
		{
			return name + ": " + Format(type, key, args);
		}
	}
}

/*
 * Names the realm codes RU and BY. None is null, which Paths and Patches map to their shared
 * empty-realm entry.
 */
using System.Collections.Generic;

using Talritra;
using Talritra.Application;
using Talritra.Extensions;

using Most.Configuration.Model.Raw;

namespace Most.Configuration.Model
{
	public static class Realm
	{
		public static string None = null;
		public static string RU = @"RU";
		public static string BY = @"BY";
		public static readonly HashSet<string> Names = new HashSet<string>
		{
			RU, BY
		};
	}
}

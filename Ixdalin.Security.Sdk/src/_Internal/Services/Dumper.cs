/*
 * Builds a text line for an authority level: "Level N: " followed by the names of its true bool
 * properties.
 */
using Ixdalin.Security.Sdk.Dtos;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ixdalin.Security.SDK._Internal.Services
{
    public class Dumper
    {
		public static string DumpAuthorities(AuthorityLevel authorityLevel)
		{
			var stringBuilder = new StringBuilder($"Level {authorityLevel.LevelNumber}: ");

			var permissions = new List<string>();
			// DeclaredProperties lists only properties declared on the runtime type, not inherited
			// ones.
			var properties = new List<PropertyInfo>(authorityLevel.GetType().GetTypeInfo().DeclaredProperties);
			foreach (var x in properties.Where(x => x.PropertyType == typeof(bool)))
			{
				if ((bool)x.GetValue(authorityLevel))
				{
					permissions.Add(x.Name);
				}
			}
			// With true flags A and B at level 3 this gives "Level 3: A,B"; with none, nothing
			// follows the space.
			stringBuilder.Append(string.Join(",", permissions));
			return stringBuilder.ToString();
		}
	}
}

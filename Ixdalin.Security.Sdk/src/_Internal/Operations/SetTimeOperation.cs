/*
 * Holds the date and time the panel clock is set to.
 */
using System;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
	internal class SetTimeOperation {
		public DateTime DateTime { get; set; }
	}
}

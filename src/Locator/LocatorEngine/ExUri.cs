/*
 * Subclasses Uri with only a pass-through constructor, so parsing matches Uri exactly.
 */
using System;

namespace LocatorEngine
{
	public class ExUri : Uri
	{
		public ExUri(string uriString) : base(uriString)
		{
		}
	}
}

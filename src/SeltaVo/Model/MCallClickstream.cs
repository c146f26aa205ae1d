/*
 * Represents a clickstream entry of a call under the object name call_clickstream__v, with plain
 * auto-properties. It orders entries by name__v from the base class, and entries with an empty
 * name sort after named ones.
 */
using System;

namespace SeltaVo.Model
{
	public class MCallClickstream : SObject, IComparable<MCallClickstream>
	{

		public MCallClickstream()
		{
			SObjName = "call_clickstream__v";
		}

		public int CompareTo(MCallClickstream other)
		{
			int compareResult = 0;

			if (string.IsNullOrEmpty(this.name__v))
			{
				compareResult = (other != null && string.IsNullOrEmpty(other.name__v)) ? 0 : 1;
			}
			else
			{
				// Throws if other is null; an empty or null other.name__v compares as greater.
				compareResult = string.IsNullOrEmpty(other.name__v) ? -1 : this.name__v.CompareTo(other.name__v);
			}
			return compareResult;
		}

		public string call__v { get; set; }
		public string clm_id__v { get; set; }
		public string product__v { get; set; }
		public string key_message__v { get; set; }
		public string presentation_id__v { get; set; }
	}
}

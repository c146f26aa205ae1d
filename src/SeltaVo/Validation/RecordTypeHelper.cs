/*
 * Pairs a record type's id and name so it compares equal to either string.
 */
using System;

namespace SeltaVo.Validation
{
	public class RecordTypeHelper
	{
		public string ID { get; set; }
		public string Name { get; set; }

		public override bool Equals(object obj)
		{
			if (obj is RecordTypeHelper)
			{
				var a = (RecordTypeHelper)obj;
				return a.ID == ID && a.Name == Name;
			}
			else if (obj is string)
			{
				var s = (string)obj;
				return ID == s || Name == s;
			}
			// Other types fall back to reference equality.
			return base.Equals(obj);
		}
	}
}

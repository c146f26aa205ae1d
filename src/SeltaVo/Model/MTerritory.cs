using System;
using System.Collections.Generic;
using ReactiveUI.Fody.Helpers;

namespace SeltaVo.Model
{
	/// <summary>
	/// Territory record stored as "territory__v"; its properties are reactive and notify through
	/// the ReactiveUI weaving.
	/// </summary>
	public class MTerritory : SObject, ITerritoryObject, IComparable
	{
		public string ApiName => api_name__v;
		public Dictionary<string, string> Groups { get; } = [];

		[ReactiveAttribute] public string api_name__v { get; set; }
		[ReactiveAttribute] public string country__v { get; set; }
		[ReactiveAttribute] public string description__v { get; set; }
		[ReactiveAttribute] public string global_id__sys { get; set; }
		[ReactiveAttribute] public string link__sys { get; set; }
		[ReactiveAttribute] public string master_align_id__v { get; set; }
		[ReactiveAttribute] public string parent_territory__v { get; set; }

		public MTerritory()
        {
			SObjName = "territory__v";
        }

		/// <summary>
		/// Ordinal comparison by name. A territory with a null name sorts after any named territory;
		/// other must be an MTerritory or the cast throws. Example: "B" sorts before "a" because
		/// uppercase letters have lower ordinals.
		/// </summary>
		public int CompareTo(object other)
		{
			var otherName = ((MTerritory) other).name__v;
			if (name__v is null)
				return otherName is null ? 0 : 1;
			return otherName is not null ? string.Compare(name__v, otherName, StringComparison.Ordinal) : -1;
		}

		/// <summary>
		/// Parent links form the territory hierarchy through parent_territory__v.
		/// </summary>
		public void SetParentId(string parentId)
		{
			parent_territory__v = parentId;
		}

		public string GetParentId()
		{
			return parent_territory__v;
		}

		public override string ToString()
		{
			return name__v;
		}
		
	}
}

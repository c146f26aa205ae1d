/*
 * Represents the assignment of an account to a territory, stored as "account_territory__v". The
 * [Reactive] attribute from ReactiveUI.Fody weaves change notification into its auto-properties.
 * Through ITerritoryObject, territory__v serves as the parent id. Instances sort by name using
 * ordinal comparison, with null names last.
 */
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
	public class MAccountTerritory : SObject, ITerritoryObject, IComparable
    {
		#region Synchronized Data Properties
		[Reactive] public string account__v { get; set; }
		[Reactive] public string external_id__v { get; set; }
		[Reactive] public bool manual__v { get; set; }
		[Reactive] public bool rule__v { get; set; }
		[Reactive] public string global_id__sys { get; set; }
		[Reactive] public string link__sys { get; set; }
		[Reactive] public string territory__v { get; set; }
		#endregion

		/// <summary>
		/// Created empty with each instance; the dictionary reference cannot be replaced, but its
		/// entries can be changed.
		/// </summary>
		public Dictionary<string, string> Groups { get; } = new Dictionary<string, string>();

		public MAccountTerritory()
		{
			// Set the name of the persistent S Object
			base.SObjName = "account_territory__v";
		}

		public int CompareTo(object other)
		{
			// The argument must be an MAccountTerritory; any other type throws
			// InvalidCastException at this cast.
			string otherName = ((MAccountTerritory)other).name__v;
			if (this.name__v == null)
				return otherName == null ? 0 : 1;
			// Null names go last. Ordinal comparison puts "B" before "a", because uppercase
			// letters have lower code points.
			return otherName == null ? -1 : StringComparer.Ordinal.Compare(this.name__v, otherName);
		}

		public void SetParentId(String parentId)
		{ this.territory__v = parentId; }

		public string GetParentId()
		{ return this.territory__v; }

		public override string ToString()
		{
			return this.name__v;
		}

		/// <summary>
		/// Returns the display name, not the "account_territory__v" object name.
		/// </summary>
		public string ApiName => this.name__v;
	}
}

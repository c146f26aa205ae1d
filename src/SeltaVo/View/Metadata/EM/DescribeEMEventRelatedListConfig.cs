/*
 * Related list config for event child objects. It moves a per-object name column to the front and
 * sorts ascending by whatever column ends up first. InitDefaultSortColumn reads PageFields, so
 * BuildPageFields must run before it or no sort is set.
 */
using SeltaVo.ViewModel;
using System.Collections.Generic;
using System.Linq;


namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventRelatedListConfig : DescribeRelatedListConfig
	{
		/// <summary>
		/// Maps each related object to the field shown as its first column. Objects missing from
		/// the map get no column moved to the front.
		/// </summary>
		private Dictionary<string, string> _emObjectsToFirstColumn = new()
		{
			{ "em_attendee__v", "attendee_name__v" },
			{ "em_event_speaker__v", "speaker_name__v" },
			{ "em_event_team_member__v", "name__v" },
			{ "em_event_material__v", "event_material_name__v" },
			{ "em_event_budget__v", "budget__v" },
			{ "em_event_session__v", "name__v" },
		};

		public DescribeEMEventRelatedListConfig(DescribePageConfigBase page) : base(page)
		{
		}

		protected override void BuildPageFields(TortenexRelatedListData relatedListData)
		{
			_ = _emObjectsToFirstColumn.TryGetValue(ObjectName, out var objectFirstColumnName);
			foreach (var field in relatedListData.Fields)
			{
				var fieldConfig = CreateDescribeFieldConfig(field.Name, field.Label);
				if (fieldConfig is not null)
				{
					// The first-column field is inserted before the ToHide check, so it is shown
					// even where ToHide would hide it. Every other field is appended in metadata
					// order.
					if (fieldConfig.GetFieldName() == objectFirstColumnName)
					{
						PageFields.Insert(0, fieldConfig); // Display the first column at the first position.
						continue;
					}
					if (!ToHide(fieldConfig))
					{
						PageFields.Add(fieldConfig);
					}
				}
			}
		}

		protected override void InitDefaultSortColumn(TortenexRelatedListData relatedListData)
		{
			var firstFieldConfig = PageFields.FirstOrDefault();
			// With no page fields, both sort columns keep their previous values.
			if (firstFieldConfig is null)
			{
				return;
			}

			// A bind property containing a dot is passed along so the sort uses that path;
			// otherwise only the field name is given.
			var sortCmdParam = firstFieldConfig.BindProperty?.Contains('.') ?? false
				? new RelatedlistSortCmdParam(firstFieldConfig.DefnField.Name, ObjectName, Name, firstFieldConfig.BindProperty)
				: new RelatedlistSortCmdParam(firstFieldConfig.DefnField.Name, ObjectName, Name);

			// The simple and full list views both start with the same column, sorted ascending.
			_simpleListSortColumn = _fullListSortColumn = sortCmdParam;
			_simpleListSortColumn.Ascending = true;
			_fullListSortColumn.Ascending = true;
		}

		protected override bool ToHide(DescribeFieldConfig field)
		{
			// Auto-number fields are hidden on top of whatever the base rules hide.
			return base.ToHide(field) || field.DefnField.AutoNumber;
		}
	}
}

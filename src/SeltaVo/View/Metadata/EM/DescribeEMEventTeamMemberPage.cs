/*
 * Page config for event team members. It reorders layout items around team_member_type__v and adds
 * hide rules based on member type. The constructor hands the base a cloned layout, moves the type
 * field and its dependent fields together, and rewrites each detail section's item list. It then
 * picks the extra rule set that LayoutRules appends to the base rules.
 */
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Localization;
using SeltaVo.Model.EM;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Universal;
using Rule = SeltaVo.View.Metadata.EM.LayoutRules;

namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventTeamMemberPage : DescribePageConfigBase
	{
		/// <summary>
		/// Each dependent is inserted directly after the type field, so the present ones end up in
		/// reverse of this order. For example, all five give type, team_member__v, virtual_role__v,
		/// first_name__v, last_name__v, group_name__v.
		/// </summary>
		private static readonly string[] _dependentFieldNames = [
			"group_name__v",
			"last_name__v",
			"first_name__v",
			"virtual_role__v",
			"team_member__v",
		];

		/// <summary>
		/// View-mode rules for records with a type field. group_name__v is hidden only when a type
		/// is set and it isn't group__v.
		/// </summary>
		private static readonly DescribeLayoutRule[] _viewModeRules =
			[
				Rule.HideFields(Rule.Never(), "name__v"),
				Rule.HideFields(Rule.Always(), "team_member__v", "first_name__v", "last_name__v"),
				Rule.HideFields(Rule.If(ViewTypeIsNot("group__v")), "group_name__v"),
			];

		private static readonly DescribeLayoutRule[] _editModeRules =
			[
				Rule.HideFields(Rule.Always(), "name__v"),
				Rule.HideFields(Rule.If(EditTypeIsNot("user__v")), "team_member__v", "virtual_role__v"),
				Rule.HideFields(Rule.If(EditTypeIsNot("group__v")), "group_name__v"),
				Rule.HideFields(Rule.If(EditTypeIsNot("write_in__v")), "first_name__v", "last_name__v"),
			];

		private readonly DescribeLayoutRule[] _extraRules;

		/// <summary>
		/// An empty type yields false, so view mode keeps group_name__v on untyped records.
		/// EditTypeIsNot treats an empty type as a mismatch, so edit mode hides every type-specific
		/// field until a type is chosen. Both casts require an MEMEventTeamMember record.
		/// </summary>
		private static System.Predicate<object> ViewTypeIsNot(string type)
		{
			return obj =>
			{
				var s = ((MEMEventTeamMember)obj).team_member_type__v;
				return !string.IsNullOrEmpty(s) && s != type;
			};
		}

		private static System.Predicate<object> EditTypeIsNot(string type)
		{
			return obj => ((MEMEventTeamMember)obj).team_member_type__v != type;
		}

		public bool HasTeamMemberTypeField { get; }

		public override DescribeLayoutRule[] LayoutRules =>
			[
				.. base.LayoutRules,
				.. _extraRules,
			];

		/// <summary>
		/// Detail sections are copied so their Items can be reassigned without touching the
		/// caller's section objects. Other section kinds, actions and rules are shared.
		/// </summary>
		private static DescribeLayout CloneLayout(DescribeLayout layout) => new DescribeLayout
		{
			Name = layout.Name,
			Sections = [.. layout.Sections.Select(CloneSection)],
			Actions = layout.Actions,
			Rules = layout.Rules,
		};

		private static DescribeLayoutSection CloneSection(DescribeLayoutSection section)
		{
			var detail = section as DescribeLayoutDetailSection;
			return detail is null ? section : new DescribeLayoutDetailSection
			{
				Title = detail.Title,
				Name = detail.Name,
				Columns = detail.Columns,
				Items = detail.Items,
				Type = detail.Type,
			};
		}

		public DescribeEMEventTeamMemberPage(
			string objectName,
			string objectType,
			DescribeLayout layout,
			bool viewMode) : base(objectName, objectType, CloneLayout(layout), viewMode)
		{
			// Each item is paired with its section in a linked list, so nodes can be moved while
			// the section each belongs to moves with it.
			var itemPairs = Layout.DetailSections
				.SelectMany(section => section.Items, (section, layoutItem) => (section, layoutItem))
				.ToLinkedList();

			// Items are keyed by field name, and a field name that appears twice across sections
			// makes ToDictionary throw.
			var itemNodesByField = itemPairs.EnumerateNodesForward()
				.ToDictionary(n => n.Value.layoutItem.Field);

			if (itemNodesByField.TryGetValue("team_member_type__v", out var teamMemberTypeNode))
			{
				HasTeamMemberTypeField = true;

				// In edit mode the type field moves to the very front, unless it is already there.
				// In view mode it keeps its place.
				if (!viewMode && teamMemberTypeNode.Previous is not null)
				{
					itemPairs.Remove(teamMemberTypeNode);
					itemPairs.AddFirst(teamMemberTypeNode);

					// ValueRef returns the stored tuple by reference, so this changes the section
					// in the node itself. The moved field joins the section of the item now after
					// it. For example, A[x, type], B[y] becomes type, x, y, with type kept in A.
					if (teamMemberTypeNode.Next?.ValueRef.section is { } nextSection)
					{
						teamMemberTypeNode.ValueRef.section = nextSection;
					}
				}

				foreach (var fieldName in _dependentFieldNames)
				{
					if (itemNodesByField.TryGetValue(fieldName, out var dependentFieldNode))
					{
						itemPairs.Remove(dependentFieldNode);
						itemPairs.AddAfter(teamMemberTypeNode, dependentFieldNode);
						// Dependents join the type field's section even if they started in another
						// one.
						dependentFieldNode.ValueRef.section = teamMemberTypeNode.ValueRef.section;
					}
				}

				foreach (var section in Layout.DetailSections)
				{
					// Items are regrouped by section in the new list order, so an item moved into
					// another section leaves its old one.
					section.Items = [.. itemPairs.Where(i => i.section == section).Select(i => i.layoutItem)];
				}

				_extraRules = viewMode ? _viewModeRules : _editModeRules;
			}
			else
			{
				// Without a type field, edit mode adds no rules and view mode still applies the
				// view rules.
				_extraRules = viewMode ? _viewModeRules : [];
			}
		}

		protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
		{
			return new DescribeEMEventTeamMemberSection(this, section);
		}

		protected override void InitLegacyDetailButtons()
		{
			// Add appends, so save-and-create comes after the inherited buttons.
			base.InitLegacyDetailButtons();
			if (!ViewMode)
			{
				DescribeLayoutActions.Add(new DescribeLayoutAction("save_and_create__v", VaultCrmCommonMessageManager.SaveAndCreateMessage, true));
			}
		}
	}
}

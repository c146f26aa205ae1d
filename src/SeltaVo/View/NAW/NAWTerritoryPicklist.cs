/*
 * Builds the territory picker for a NAW detail page. It first sets the field's read-only and
 * required flags from settings and from the parent page. It then loads the territories from the
 * page's VMNAWDetail, sorts them by name, and may add a None entry. It chooses a starting
 * territory, which can come from the selected parent account, and writes it into
 * NAWData.NAW_Territory_vod__c. The SelectionChanged handler keeps that property in line with
 * later user picks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Repository.TerritoryManagement;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.NAW;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.NAW;
using SeltaVo.Exceptions;
using SeltaVo.Service;
using AutoMapper;
using String = System.String;

namespace SeltaVo.View.NAW
{
    class NAWTerritoryPicklist : TortenexPageField
    {
        public NAWTerritoryPicklist(Metadata.DescribeFieldConfig descr)
            : base(descr)
        {
        }

        internal VMNAWDetail NAWData
        {
            get
            {
                // The value is read from the parent page's DataContext on each access, and it is
                // null when that context is some other type.
                return Parent.ParentPage.DataContext as VMNAWDetail;
            }
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (Parent != null && Parent.ParentPage != null)
            {
                var page = Parent.ParentPage.DescribePage as DescribeNAWDetailPage;
                // ReadOnly is set here only while user-assigned territories are turned off, and
                // otherwise it keeps whatever value it already had.
                if (!TortenexSettings.IsEnableUserAssignedTerr())
                {
                    //Keep territory readonly when in edit mode and has parent wizard enabled (there is a parent selected) or EntryPointParty is active.
                    if (NAWData.IsParentWizardEnabled || (page != null && page.EntryPointAccountDetail))
                    {
                        VMField.ReadOnly = true;
                    }
                    else
                    {
                        VMField.ReadOnly = false;
                    }
                }
                // The field is required when the page has TSF fields, or when no parent wizard is
                // active and the page marks territory as required.
                if (page.TSFHasFields || (!NAWData.IsParentWizardEnabled && page.TerritoryFieldRequired))
                {
                    VMField.IsRequired = true;
                }
                else
                {
                    VMField.IsRequired = false;
                }
            }

            // InitTerritories runs before Territories is read, so the list is filled first.
            NAWData.InitTerritories();

            ComboBox ctrl = new ComboBox
            {
                Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style,
            };

            AutomationProperties.SetAutomationId(ctrl, GetAutomationId());

            ObservableCollection<ITerritoryObject> territories = new ObservableCollection<ITerritoryObject>();
            foreach (ITerritoryObject t in NAWData.Territories.OrderBy(t => t.Name).ToList())
            {
                territories.Add(t);
            }
            ctrl.ItemsSource = territories;
            ctrl.SelectedValuePath = "id";
            ITerritoryObject selectedTerr = null;

            // The default pick is the first territory alphabetically. It is chosen before None is
            // inserted, so None is never picked here.
            if (territories.Count > 0)
            {
                selectedTerr = territories.First();
            }

            //ERT-TSF  required, NONE option isn't available
            if (!VMField.IsRequired)
            {
                territories.Insert(0, TerritoryManagementService.CreateTerritoryObject(String.Empty, MessageManager.StringNone, MessageManager.StringNone, String.Empty, String.Empty));
            }
            else if (territories.Count == 1)
            {
                ctrl.IsEnabled = false;
            }
            //Customers don't want Territory field copied from parent, but enabled parent will set the Territory.
            if (NAWData.IsParentWizardEnabled)
            {
                object primaryParent = NAWData.VMAcctDetail.GetValue("primary_parent__v");
                if (primaryParent != null)
                {
                    string id = primaryParent as string;
                    if (!string.IsNullOrEmpty(id))
                    {
                        var parentTerritory = RepoTerritory.GetAccountTerritoriesForUser(id, true);
                        if (parentTerritory != null && parentTerritory.Count > 0)
                            selectedTerr = parentTerritory[0];
                    }
                }
            }

            // The fallback runs only when no territory was found. For an optional field with no
            // territories the list is just None, so None is selected. For a required empty list
            // nothing is selected.
            if (selectedTerr != null)
            {
                ctrl.SelectedItem = selectedTerr;
            }
            else if (territories.Count > 0 )
            {
                ctrl.SelectedItem = territories.FirstOrDefault(x => x.id == String.Empty && x.Name == MessageManager.StringNone);
                if (ctrl.SelectedItem == null)
                {
                    ctrl.SelectedItem = territories[0];
                }
            }

            // This stores selectedTerr, which stays null even when None is shown as selected.
            NAWData.NAW_Territory_vod__c = selectedTerr;

            if (VMField.ReadOnly)
            {
                ctrl.IsEnabled = false;
            }

            // The handler is attached after the first selection is set, so that setup does not
            // fire it.
            ctrl.SelectionChanged += ctrl_SelectionChanged;

            return ctrl;
        }


        void ctrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, so the property keeps its last non-null value. Choosing
            // None stores the None object with its empty id.
            ITerritoryObject value = (sender as ComboBox).SelectedItem as ITerritoryObject;
            if (value != null)
            {
                NAWData.NAW_Territory_vod__c = value;
            }
        }
    }
}

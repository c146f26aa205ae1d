/*
 * Makes an editable checkbox field ask its containing section to refresh whenever the user toggles
 * it. CreateControlInstance hooks Tapped on a YesNoCheckBox or Click on a plain CheckBox, and both
 * lead to one shared handler that calls RefreshSection on the parent MIFFResponseSection. The
 * Unloaded handler removes both subscriptions, so the page field stops receiving events from a
 * control that has left the tree.
 */
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.DataModel;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Query;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using DataGrid = CommunityToolkit.WinUI.UI.Controls.DataGrid;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using SeltaVo.View.Align;
using SeltaVo.Service;
using SeltaVo.Resources;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;

namespace SeltaVo.View.MedicalInquiryFFResponse
{
    public class MIFRNewCheckboxField : TortenexPageField
    {
        public MIFRNewCheckboxField(DescribeFieldConfig describeControl)
            : base(describeControl)
        { }

        internal override FrameworkElement CreateControlInstance()
        {
            FrameworkElement control = base.CreateControlInstance();
            // Read-only fields get no handlers, so toggling them never triggers a section refresh.
            if (!VMField.ReadOnly)
            {
                // The YesNoCheckBox cast is tried first, and when it matches the CheckBox branch
                // is skipped; YesNoCheckBox is wired through Tapped, a plain CheckBox through
                // Click.
                YesNoCheckBox yesNoCtrl = control as YesNoCheckBox;
                if (yesNoCtrl != null)
                {
                    yesNoCtrl.Tapped += CheckBox_Tapped;
                    yesNoCtrl.Unloaded += CheckBox_Unloaded;
                }
                else
                {
                    CheckBox cb = control as CheckBox;
                    if (cb != null)
                    {
                        cb.Click += CheckBox_Tapped;
                        cb.Unloaded += CheckBox_Unloaded;
                    }
                }
            }

            return control;
        }

        /// <summary>
        /// Mirrors the subscription branches in CreateControlInstance, so each handler added there
        /// is removed by the same type test once the control unloads.
        /// </summary>
        private void CheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            YesNoCheckBox yesNo = sender as YesNoCheckBox;
            if (yesNo != null)
            {
                yesNo.Tapped -= CheckBox_Tapped;
                yesNo.Unloaded -= CheckBox_Unloaded;
            }
            else
            {
                CheckBox cb = sender as CheckBox;
                if (cb != null)
                {
                    cb.Click -= CheckBox_Tapped;
                    cb.Unloaded -= CheckBox_Unloaded;
                }
            }
        }

        private void CheckBox_Tapped(object sender, RoutedEventArgs e)
        {
            // When the field is hosted anywhere other than an MIFFResponseSection, the cast yields
            // null and the click does nothing.
            var responseSection = Parent as View.MedicalInqFF.MIFFResponseSection;

            if (responseSection != null)
            {
                responseSection.RefreshSection();
            }
        }

    }
}

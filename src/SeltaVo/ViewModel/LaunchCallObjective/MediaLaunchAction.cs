/*
 * Launches a CLM presentation for a call objective from its tile button. The tile body, built only
 * in view mode and visible only while the objective is selected, holds one expander per described
 * section. A click starts media on the call report and, if that succeeds, marks the objective
 * selected, records it as the launcher and opens the objective's presentation at its key message,
 * in present mode or normal mode depending on a setting. The objective is on by default,
 * deselection is never blocked, and nothing happens on returning to the call page.
 */
using MelneDor.Common.Applications.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.View;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata.CallObjectives;
using SeltaVo.View.Themes;
using SeltaVo.Metadata;
using SeltaVo.View.Metadata;
using SeltaVo.View.Presenter;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.LaunchCallObjective
{
    public class MediaLaunchAction : CallObjectiveLaunchAction
    {
        protected Grid _grid;

        public MediaLaunchAction(VMCallObjectiveInCallReport vmco)
        {
            Prepare(vmco, true);
        }

        public override FrameworkElement BuildContentBody(Dictionary<string, List<DescribeCallObjectiveSection>> descCallObjSection, TortenexPage parentPage, bool isViewMode)
        {
            // No body is built outside view mode or with any input missing.
            if (VMco == null || descCallObjSection == null || parentPage == null || !isViewMode)
            {
                TileBodyContent = null;
                return null;
            }

            try
            {
                var selected = VMco.Selected;
                var objectType = VMco.Objective.object_type__v;

                var itemStackPanel = new StackPanel();
                itemStackPanel.Tag = VMco;
                itemStackPanel.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;

                // A missing object type key throws KeyNotFoundException; the catch below clears
                // the body and returns null.
                foreach (var subSection in descCallObjSection[objectType])
                {
                    var controlToAdd = BuildSubSection(subSection, parentPage, VMco);
                    if (controlToAdd != null)
                    {
                        itemStackPanel.Children.Add(controlToAdd);
                    }
                }

                TileBodyContent = itemStackPanel;

                return TileBodyContent;
            }
            catch (Exception e)
            {
                TileBodyContent = null;
                return TileBodyContent;
            }
        }

        private UIElement BuildSubSection(DescribeCallObjectiveSection subSection, TortenexPage parentPage, VMCallObjectiveInCallReport vmco)
        {
            // Every section becomes an expander around an empty Grid, spaced 10 from the one
            // above.
            return new CallObjectiveSectionExpander(new Grid(), vmco) { Margin = new Thickness(0, 10, 0, 0) };
        }

        public override void AppStyleOnListItem(Grid grid, ItemsControl itemsRepeater, ResourceDictionary resourceDir)
        {
            _grid = grid;

            var btn = _grid.FindName("CallObjectiveTileTemplateLaunch_Button") as Button;

            if (btn != null)
            {
                btn.Click += btn_Click;
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            LaunchAction(true);
        }

        public override bool IsOnByDefault()
        {
            return true;
        }

        public override bool IsExitFromSelectionChanged(bool selected, ItemsControl listView)
        {
            return false;
        }

        /// <summary>
        /// Being async void, the caller does not wait for the launch; an unselected launch does
        /// nothing, leaving Selected unchanged.
        /// </summary>
        protected override async void LaunchAction(bool selected)
        {
            if (selected)
            {
                if (VMco == null || VMco.CallReport == null
                  || VMco.Objective == null)
                {
                    return;
                }

                if (!CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(VMco.Objective))
                {
                    // if it is a non-CLM media, don't launch the media.
                    return;
                }
                // Selection and launcher tracking are set only after the call report agrees to
                // start media; on false the objective stays as it was.
                if (await VMco.CallReport.InitiateStartMedia(false))
                {
                    VMco.Selected = true;
                    VMco.CallReport.CLMLaunchedByCallObjective = VMco;
                    var clmPresentationId = VMco.Objective.clm_presentation__v;
                    var clmSlideId = VMco.Objective.clm_messaging__v;
                    // With no presentation id the objective is still marked selected and recorded
                    // as launcher, but nothing opens.
                    if (!string.IsNullOrEmpty(clmPresentationId))
                    {
#pragma warning disable 4014
                        var mediaServices = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
                        var settingService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISettingsService>();
                        // Read from tortenex_settings__v and false when unset, so normal mode is
                        // the default.
                        bool enableAutoLaunch = settingService.GetBooleanWithDefault("clm_enable_auto_launch__v", false, "tortenex_settings__v");

                        if (enableAutoLaunch) 
                        {
                            // The open calls are not awaited, so LaunchAction finishes while the
                            // presentation is still opening.
                            mediaServices.OpenPresentationInPresentMode(presId: clmPresentationId, keyMessageId: clmSlideId);
                        }
                        else
                        {
                            mediaServices.OpenPresentationInNormalMode(presId: clmPresentationId, keyMessageId: clmSlideId);
                        }
#pragma warning restore 4014
                    }
                }
            }
        }

        public override void AfterLaunchAndBackToCallPage(bool savedCallReport, object param)
        {
        }
    }

}

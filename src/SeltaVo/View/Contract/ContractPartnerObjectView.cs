/*
 * Builds an editable form for one contract partner inside a contract's view. GetObjectView clears
 * the grid and rebuilds everything on each call. It creates a new partner view model in Edit state
 * from ContractPartner and VMContract, and moves any attachments held by the previous tab model
 * onto it. It then stores the new model back on VMContract.CPVMForTabView and lays out the visible
 * sections in a non-selectable ListView. The fields of those sections are collected by name and
 * handed back to the view model. ContractPartner and VMContract are set directly before the call.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.View.Utility;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Helper;
using CommonServiceLocator;
using SeltaVo.ViewModel;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.Interfaces;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media.Animation;

namespace SeltaVo.View.Contract
{
    public class ContractPartnerObjectView : IObjectView
    {
        private Grid _view;
        private ListView _sectionsView;
        internal SeltaVo.Model.MContractPartner ContractPartner;
        internal SeltaVo.ViewModel.VMContract VMContract;

        public ContractPartnerObjectView()
        {
            _view = new Grid()
            {
                Background = new SolidColorBrush(Colors.White)
            };
        }

        public FrameworkElement GetObjectView()
        {
            _view.Children.Clear();
            // Without a partner, an empty white grid is returned.
            if (ContractPartner == null)
                return _view;

            Dictionary<string, object> bindableObjects = new Dictionary<string, object>();
            bindableObjects.Add("Model", ContractPartner);
            bindableObjects.Add("contract__vr", VMContract);
            // The view model gets the partner model as "Model" and the contract view model as
            // "contract__vr". Links are turned off after initialisation.
            VMBase viewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(ContractPartner.id, "contract_partner__v", ContractPartner.object_type__v, eObjectState.Edit, bindableObjects);
            viewModel.PostInitInstance();
            viewModel.DisableLink = true;
            // The previous tab model's attachments are carried over only when there are some. Each
            // one is reparented to the new model before it is added, so it points at the model
            // that now shows it. When there are none, the new model keeps its own attachments.
            if(VMContract.CPVMForTabView != null && VMContract.CPVMForTabView.Attachments.Count > 0)
            {
                var newVM = viewModel as VMContractPartner;
                newVM.Attachments.Clear();
                foreach(var attach in VMContract.CPVMForTabView.Attachments)
                {
                    attach.ParentVMForAttachment = newVM;
                    newVM.Attachments.Add(attach);
                }
            }

            // Replacing CPVMForTabView here lets the next rebuild find the attachments just moved.
            VMContract.CPVMForTabView = viewModel as VMContractPartner;

            viewModel.WithoutRelatedLists = true;

            TortenexPage page = TortenexPageBuilder.CreateTortenexPage(viewModel);
            // If no page can be built, the grid is returned empty but CPVMForTabView has already
            // been replaced.
            if (page == null)
                return _view;
            
            page.PageWidth = ViewUtils.GetVerticalPageWidth();


            _sectionsView = new ListView();
            
            // An empty transition collection turns off the list's item animations.
            _sectionsView.ItemContainerTransitions = new TransitionCollection();
            _sectionsView.SelectionMode = Microsoft.UI.Xaml.Controls.ListViewSelectionMode.None;
            _sectionsView.ItemContainerStyle = Application.Current.Resources["TortenexListViewItemStyleVertical"] as Style;
            _sectionsView.IsSwipeEnabled = false;
            var dic = new Dictionary<string, VMField>();
            foreach (TortenexSection s in page.VSections)
            {
                // Collapsed sections, and sections that build no element, are skipped entirely, so
                // their fields are not registered either.
                if (s.ToRender() == Microsoft.UI.Xaml.Visibility.Collapsed)
                    continue;
                FrameworkElement element = s.BuildToggleSection(new Microsoft.UI.Xaml.Thickness(0), viewModel, true, Tortenex.CrmDesktop.Common.Features.TypographyThemeResourceKey.CaptionHeavy);
                
                if(element == null)
                {
                    continue;
                }

                // Fields are keyed by field name. A later field with the same name overwrites an
                // earlier one, so AddedVMFields win over VMFields, and later sections win over
                // earlier ones.
                foreach (var vmField in s.VMFields)
                {
                    dic[vmField.DescribeControl.DefnField.Name] = vmField;
                }
                foreach (VMField vmField in s.AddedVMFields)
                {
                    dic[vmField.DescribeControl.DefnField.Name] = vmField;
                }
                _sectionsView.Items.Add(element);
            }

            // Gives the view model the fields of the rendered sections only, keyed by name.
            viewModel.SetVMFields(dic,false);

            _view.Children.Add(_sectionsView);
            
            Grid.SetRow(_sectionsView, 1);
            return _view;
        }

        public ListView GetSectionView()
        {
            return _sectionsView;
        }

        public Grid GetView()
        {
            return _view;
        }

        public string GetViewName()
        {
            return "contract_partner__v";
        }

    }


}

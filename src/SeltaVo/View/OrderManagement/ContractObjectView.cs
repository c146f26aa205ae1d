/*
 * Shows a contract record as one vertical, scrollable list, rebuilt inside a single white Grid on
 * each call. When a contract is set and it is not MContract.ContractNone, GetObjectView asks the
 * view-model builder for a contract view model and turns off its links and related lists. It
 * builds a page layout from that model and adds a collapsible block to a ListView for each section
 * that renders. If the layout includes attachments, it adds an Attachments expander last. Every
 * early exit returns the same Grid with no children.
 */
using CommonServiceLocator;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Contract;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.OrderManagement
{
    internal class ContractObjectView : IObjectView
    {
        /// <summary>
        /// Created once in the constructor and returned by every GetObjectView call, so callers
        /// always get the same element back with its children replaced.
        /// </summary>
        private Grid _view = null;
        /// <summary>
        /// Set this before calling GetObjectView; while it is null or ContractNone, the view comes
        /// back empty.
        /// </summary>
        internal MContract Contract = null;

        public ContractObjectView()
        {
            _view = new Grid() { Background = new SolidColorBrush(Colors.White) };
        }

        public FrameworkElement GetObjectView()
        {
            // Clearing first means content from an earlier call never stacks up, and the early
            // returns below leave an empty white grid.
            _view.Children.Clear();
            if (Contract == null || Contract == MContract.ContractNone)
                return _view;

            VMBase viewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                    .CreateInstance(Contract.id, "contract__v", Contract.object_type__v, eObjectState.Create, null);
            // Both flags are set before the page is built from the view model, so the built
            // sections can see them.
            viewModel.DisableLink = true;
            viewModel.WithoutRelatedLists = true;
            TortenexPage tortenexPage = TortenexPageBuilder.CreateTortenexPage(viewModel, null);

            // If no page can be built for this model, nothing is shown.
            if (tortenexPage == null)
            {
                return _view;
            }

            tortenexPage.PageWidth = ViewUtils.GetVerticalPageWidth();

            ListView content = new ListView();
            // An empty transition collection makes items appear without the default container
            // animations.
            content.ItemContainerTransitions = new TransitionCollection();
            content.SelectionMode = ListViewSelectionMode.None;
            content.ItemContainerStyle = Application.Current.Resources["TortenexListViewItemStyleVertical"] as Style;
            content.IsSwipeEnabled = false;
            foreach (TortenexSection section in tortenexPage.VSections)
            {
                // A section is skipped when ToRender says Collapsed, or when BuildToggleSection
                // returns null.
                if (section.ToRender() != Visibility.Collapsed)
                {
                    FrameworkElement outerGrid = section.BuildToggleSection(new Thickness(16, 0, 16, 0), viewModel);
                    if (outerGrid != default)
                    {
                        content.Items.Add(outerGrid);
                    }
                }
            }

            // Added after the loop, so Attachments is always the last item in the list.
            if (tortenexPage.DescribePage.IsAttachmentOnLayout) 
            {
                string attachmentTitle = 
                        MessageManager.getMessageCatalogWithDefault("ATTACHMENTS",
                                                                    MessageCatalogConstants.MSG_CAT_CONTRACTS, "Attachments");

                ContractAttachments attachments = new ContractAttachments
                {
                    DataContext = viewModel
                };
                Controls.Expander expander = new Controls.Expander(attachmentTitle, attachments);
                content.Items.Add(expander);
            }

            _view.Children.Add(content);
            Grid.SetRow(content, 1);

            return _view;
        }

        public string GetViewName()
        {
            return "contract__v";
        }
    }
}

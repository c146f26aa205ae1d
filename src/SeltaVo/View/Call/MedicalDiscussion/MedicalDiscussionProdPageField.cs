/*
 * Presents the product of a medical discussion as a lookup link label. The view model's Product
 * drives both the bound text and the read-only display. Selections from the lookup popup, or edits
 * to its search text, are matched to data.Products by ProductKey. ProductUpdated is then called so
 * the view model can react. The lookup is built from the same product list, searched by
 * FormattedName.
 */
using CommonServiceLocator;
using DataModelsShared;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.View.Controls.GenericView.Lookup;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Call.MedicalDiscussion
{
    class MedicalDiscussionProdPageField : TortenexLinkLabelMVVM
    {
        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        private Binding _textBinding;
        /// <summary>
        /// Resolved from the service locator on each access rather than stored.
        /// </summary>
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        public MedicalDiscussionProdPageField(DescribeFieldConfig descr) : base(descr) { }


        // If the page field has text content, this must return the property on which the text attribute of the view control must be bound
        protected override Binding TextBinding
        {
            get
            {
                if (_textBinding == null)
                {
                    _textBinding = new Binding();
                    _textBinding.Path = new PropertyPath("Product.FormattedName");
                    _textBinding.Mode = BindingMode.OneWay;
                }
                return _textBinding;
            }
        }
        /// <summary>
        /// With no VMMedicalDiscussion context or no product, displayContent stays empty. The
        /// result then comes from IsSomething on that empty string.
        /// </summary>
        protected override bool OverrideDisplayContentInReadOnlyMode(SeltaVo.Model.SObject sobj, out string displayContent)
        {
            displayContent = string.Empty;
            VMMedicalDiscussion data = GetDataContext() as VMMedicalDiscussion;
            if(data != null)
            {
                displayContent = data.Product?.FormattedName ?? string.Empty;
            }

            return displayContent.IsSomething();
        }
        protected override void popup_Closed(object sender, object e)
        {

            // data is used without a null check below, so this handler expects a
            // VMMedicalDiscussion context.
            VMMedicalDiscussion data = GetDataContext() as VMMedicalDiscussion;
            if (_lookupVM.SelectedItem != null)
            {
                // Example: a selected item with Id "P1" picks the product whose ProductKey is
                // "P1". If no product matches, the product is cleared rather than kept.
                MProduct matchingProduct = data.Products.FirstOrDefault(x => x.ProductKey == _lookupVM.SelectedItem.Id);
                if (matchingProduct == null) data.Product = null;
                else data.Product = matchingProduct;
                data.ProductUpdated();
            }else if (_lookupVM.ClearClicked)
            {
                data.Product = null;
                data.ProductUpdated();
            }
            // The base handler runs only after the view model has been updated.
            base.popup_Closed(sender, e);
        }

        /// <summary>
        /// Empty on purpose, so search completion does not trigger the base handling.
        /// </summary>
        protected override void lookup_SearchCompleted(object sender, SelectionChangedEventArgs e) { }
        protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
        {
            // The previous lookup is cleaned up before being replaced, so only one lookup view
            // model stays live.
            if (_lookupVM != null)
                _lookupVM.Cleanup();

            VMMedicalDiscussion data = GetDataContext() as VMMedicalDiscussion;
            _lookupVM = new VMLookupMedicalDiscussion(sobjName, data.Model, null, GetControllingFieldPredicate(sobjName));
            // Items are searched by FormattedName and identified by ProductKey. This matches the
            // keys compared against data.Products in the handlers above.
            _lookupVM.SearchTextField = "FormattedName";
            _lookupVM.IdField = "ProductKey";
            _lookupVM.Initialize(GetLookupItems(), data.Products, initialFilter);
            var field = MetadataProvider.GetFieldDefn("medical_discussion__v", "product__v");
            // The popup title comes from the metadata label of product__v when that field is
            // defined; otherwise the title is not set here.
            if (field != null)
            {
                _lookupVM.Title = field.Label;
            }

            return _lookupVM;
        }

        protected override void SearchTextChanged(string searchText)
        {
            base.SearchTextChanged(searchText);
            VMMedicalDiscussion data = GetDataContext() as VMMedicalDiscussion;
            // ProductUpdated is raised only when the lookup selection differs from the current
            // product's key. Repeated search edits with an unchanged selection therefore do
            // nothing.
            if (_lookupVM.SelectedItem == null || _lookupVM.SelectedItem.Id != data.Product?.ProductKey)
            {
                if (_lookupVM.SelectedItem == null) data.Product = null;
                else
                {
                    MProduct matchingProduct = data.Products.FirstOrDefault(x => x.ProductKey == _lookupVM.SelectedItem.Id);
                    if (matchingProduct == null) data.Product = null;
                    else data.Product = matchingProduct;
                }

                data.ProductUpdated();
            }
        }

        /// <summary>
        /// Two lookup columns: a hyperlink on FormattedName, 600 wide, labelled from name__v, and
        /// the product_identifier__v field.
        /// </summary>
        protected override System.Collections.Generic.List<LookupItem> GetLookupItems()
        {
            return new System.Collections.Generic.List<LookupItem>
            {
                new PropertyLookupItem{LookupItemType = LookupItemType.HyperLink,PropertyName = "FormattedName"
                    ,AlternativeFieldForLabel= "name__v", ControlWidth=600},
                new LookupItem()
                {
                        LookupItemType = LookupItemType.Field,
                        FieldName="product_identifier__v"
                }
            };
        }
    }
}

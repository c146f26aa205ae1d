/*
 * Builds the display row for one documented interest inside a call report. The constructor stores
 * the interest, its optional scientific interest and the expiration field's access, then fills
 * every label once, so the labels do not change after construction. Missing data falls back to
 * catalog messages with English defaults. The open command first asks the parent call report for
 * an implicit save and stops if it returns false; otherwise it builds an edit or view model for
 * the documented interest and opens it in an overlay.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Metadata;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Settings;
using SeltaVo.DataContext;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Localization;
using SeltaVo.Logging;

namespace SeltaVo.ViewModel.Call
{
    public class VMCallDocumentedInterest : TortenexObservableObject
    {
        #region Private Members
        private readonly MScientificInterest _scientificInterest;
        private readonly VMCallReport _parentCallReport;
        /// <summary>
        /// True only when the expiration field was passed in and is marked Editable.
        /// </summary>
        private readonly bool _hasEditFLSToExpiration;
        /// <summary>
        /// True whenever an expiration field was passed in; it decides whether "No Expiration" is
        /// shown.
        /// </summary>
        private readonly bool _hasReadFLSToExpiration;
        private bool _isSelected;
        private RelayCommand _openCallDocumentedInterest;
        #endregion

        #region Public Properties

        public MDocumentedInterest DocumentedInterest { get; }

        public string ScientificInterestLabel { get; private set; } = string.Empty;
        public string ProductLabel { get; private set; } = string.Empty;
        /// <summary>
        /// Unlike the other labels it has no default, so it stays null when the interest has no
        /// text.
        /// </summary>
        public string DIInterestTextLabel { get; private set; }
        public string ExpirationLabel { get; private set; } = string.Empty;
        public string HyperlinkButtonLabel { get; private set; } = string.Empty;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public RelayCommand OpenCallDocumentedInterest => _openCallDocumentedInterest ??= new RelayCommand(OpenDocumentedInterest);

        #endregion

        #region Constructors  
        /// <summary>
        /// Runs no initialization, so the fields and DocumentedInterest stay null and the labels
        /// keep their defaults.
        /// </summary>
        public VMCallDocumentedInterest() { }
        #endregion

        #region Constructors 
        public VMCallDocumentedInterest(MDocumentedInterest documentedInterest, MScientificInterest scientificInterest, Field expirationDateField, VMCallReport parentCallReport)
        {
            _hasEditFLSToExpiration = expirationDateField?.Editable ?? false;
            _hasReadFLSToExpiration = expirationDateField != null;

            _scientificInterest = scientificInterest;
            DocumentedInterest = documentedInterest;
            _parentCallReport = parentCallReport;

            InitLabels();
        }
        #endregion

        #region Private Methods

        private void InitLabels()
        {
            // For example, a scientific interest with an empty name, or none at all, shows the
            // catalog "DOCUMENTED_INTEREST" text.
            ScientificInterestLabel = !string.IsNullOrEmpty(_scientificInterest?.Name) ? _scientificInterest.Name : MessageManager.getMessageCatalogWithDefault("DOCUMENTED_INTEREST", MessageCatalogConstants.MSG_CAT_MEDICAL, "Documented Interest"); // scientific interest name or Documented Interest record type by default

            List<string> documentLabels = new();
            if (!string.IsNullOrEmpty(_scientificInterest?.product__v))
            {
                documentLabels.Add(_scientificInterest.product__v);
            }

            if (!string.IsNullOrEmpty(_scientificInterest?.detail_group__v))
            {
                documentLabels.Add(_scientificInterest.detail_group__v);
            }

            // When neither product nor detail group is set, ProductLabel keeps its empty default.
            if (documentLabels.Any())
            {
                // The ids are resolved through the product repository and the resolved names are
                // joined, for example "Alpha | Beta" when both resolve.
                this.ProductLabel = string.Join(" | ", RepoProducts.GetProducts(documentLabels).Select(x => x.Value.Name));
            }

            if (!string.IsNullOrEmpty(DocumentedInterest?.documented_interest_text__v))
            {
                // Need to clean up the HTML text to not include carriage return and such.
                // This is because we need the initial text of the html.
                HtmlAgilityPack.HtmlDocument doc = new();
                // Line breaks, tabs and the common entities are stripped or decoded before
                // parsing, so the first text node found below is real content and not a
                // whitespace-only node between tags. &amp; is replaced last so that text like
                // &amp;lt; becomes &lt; and is not decoded a second time.
                doc.LoadHtml(DocumentedInterest.documented_interest_text__v.Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty).Replace("&nbsp;", " ").Replace("&#39;", "'").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&"));

                // Takes the first text node in document order; it is null when the markup has no
                // text.
                var node = doc.DocumentNode?.SelectSingleNode("//text()");

                // We need to get out of the bullet point list.
                while (!"li".Equals(node?.Name) && node?.ParentNode != null && node.ParentNode.Line == node.Line)
                {
                    node = node.ParentNode;
                }

                // With no text node found, the label becomes empty instead of null.
                DIInterestTextLabel = node?.InnerText ?? string.Empty;
            }

            // Check if there is an expiration date.
            if (DocumentedInterest?.expiration_date__v != null)
            {
                // The date is formatted with the app's long date pattern without weekday in the
                // current localization culture, then placed into the catalog "Expires {0}"
                // template.
                this.ExpirationLabel = string.Format(MessageManager.getMessageCatalogWithDefault("EXPIRES", MessageCatalogConstants.MSG_CAT_MEDICAL, "Expires {0}"), DocumentedInterest.expiration_date__v?.ToString(LocalizationUtils.LONGDATEFORMATWITHOUTDAYOFTHEWEEK, LocalizationUtils.Culture));
            }
            else
            {
                this.ExpirationLabel = _hasReadFLSToExpiration ? MessageManager.getMessageCatalogWithDefault("NO_EXPIRATION", MessageCatalogConstants.MSG_CAT_MEDICAL, "No Expiration") : string.Empty; // only display if read access to expiration date
            }

            // The ?? is evaluated before ?:, so a null DocumentedInterest counts as not editable
            // and gets "View Details".
            this.HyperlinkButtonLabel = DocumentedInterest?.IsEditable() ?? false ? MessageManager.getMessageCatalogWithDefault("MANAGE_INTERESTS", MessageCatalogConstants.MSG_CAT_MEDICAL, "Manage") : MessageManager.getMessageCatalogWithDefault("VIEW_DETAILS", MessageCatalogConstants.MSG_CAT_MEDICAL, "View Details");
        }

        #endregion

        #region Private Commands

        private void OpenDocumentedInterest()
        {
            // If the parent call report's implicit save returns false, no overlay is opened.
            if (!_parentCallReport.ImplicitSave())
            {
                return;
            }

            // The parent report is always passed; the scientific interest id is added only when
            // one exists.
            var extraParams = new Dictionary<string, object>() { { "ParentCallReport", _parentCallReport } };
            if (_scientificInterest != null)
            {
                extraParams["scientific_interest__v"] = _scientificInterest.id;
            }

            var viewModelBuilder = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>();

            var _overlayController = ServiceLocator.Current.GetInstance<SeltaVo.View.Utility.OverlayController>();
            if (DocumentedInterest.IsEditable())
            {
                // Edit branch: the same id, object name and object type as the view branch, but in
                // EDIT state and without the InViewMode flag.
                var viewModel = viewModelBuilder.CreateInstance(DocumentedInterest.id, "documented_interest__v", DocumentedInterest.object_type__v, eObjectState.EDIT, extraParams);
                _overlayController.OpenObjectInOverlay(null, viewModel); // Open the Documented Interest.
            }
            else // We only have read access to the Documented Interest.
            {
                // Set only in the read branch, alongside the VIEW state passed to the builder.
                extraParams["InViewMode"] = true;

                var viewModel = viewModelBuilder.CreateInstance(DocumentedInterest.id, "documented_interest__v", DocumentedInterest.object_type__v, eObjectState.VIEW, extraParams);
                _overlayController.OpenObjectInOverlay(null, viewModel); // Open the Documented Interest.
            }

        }

        #endregion
    }
}

/*
 * Keeps the interest-category picklist for a documented interest: DisplayInterestCategories holds
 * the entries offered, and SelectedInterestCategories holds the user's picks. The metadata
 * provider, taken from the service locator, supplies both the default entries and the entries for
 * a given scientific-interest object type. While the parent view model is in Edit state, each
 * change of selection is written back to the parent's documented interest as one semicolon-joined
 * string of entry values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using CommonServiceLocator;
using DynamicData;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.Shared;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Business;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Misc;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Common.ViewModels.Misc;
using Tortenex.CrmDesktop.Common.Wrappers;
using SeltaVo.Metadata;
using SeltaVo.Model.EloquaWrapper;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel.ActionButton;
using SeltaVo.Shared;
using SeltaVo.ViewModel.DetailPages;
using SeltaVo.ViewModel.DetailPages.AccountDetails;
using SeltaVo.ViewModel.LobbyPage;
using SeltaVo.ViewModel.MyLibrary;
using SeltaVo.ViewModel.MyLibrary.Detail;
using SeltaVo.ViewModel.MyLibrary.Detail.Metadata;
using SeltaVo.ViewModel.MyLibrary.Detail.Picklist;
using SeltaVo.ViewModel.OnDeviceCoaching.Metadata;
using SeltaVo.ViewModel.OnDeviceCoaching.Detailed;
using SeltaVo.ViewModel.Popover;
using SeltaVo.ViewModel.ReferencesUsed.SubView;
using Tortenex.CrmDesktop.Services.Database;


namespace SeltaVo.ViewModel.DocumentedInterest
{
    public class VMDIInterestCategory : TortenexObservableObject
    {
        /// <summary>
        /// Built on first read and cached. The localized "Select {0}" format is filled with the
        /// label of the interest_category__v field on documented_interest__v, falling back to
        /// "Scientific Interest" when that field definition is missing.
        /// </summary>
        public string PlaceHolderText
        {
            get
            {
                if (string.IsNullOrEmpty(_placeHolderText))
                {
                    var format = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECT_FIELD, MessageCatalogConstants.MSG_CAT_COMMON, "Select {0}");
                    var @field = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetFieldDefn("documented_interest__v", "interest_category__v", true);
                    _placeHolderText = string.Format(format, @field?.Label ?? "Scientific Interest");
                }

                return _placeHolderText;
            }
        }

        private const string _multiPicklistStringFormat = "{0};{1}";
        private const string _commaSeperatedStringFormat = "{0}, {1}";
		
		private readonly VMDocumentedInterest _vmDocumentedInterest;
		private string _placeHolderText;
		
        public ObservableCollection<TortenexPicklistEntry> DisplayInterestCategories { get; } = new ObservableCollection<TortenexPicklistEntry>();

        /// <summary>
        /// Non-generic IList. When the selection is written back, items that are not
        /// TortenexPicklistEntry are ignored.
        /// </summary>
        private IList _selectedInterestCategories = new List<TortenexPicklistEntry>();
        public IList SelectedInterestCategories
        {
            get { return _selectedInterestCategories; }
            set
            {
                // Compared by reference, so assigning a new list always counts as a change, even
                // when it holds the same entries.
                if (_selectedInterestCategories != value)
                {
                    _selectedInterestCategories = value;

                    // Outside Edit state, or with no parent or documented interest, the stored
                    // value is left alone. Picking entries with values A and B stores "A;B", and
                    // an empty or null selection stores an empty string.
                    if (_vmDocumentedInterest?.DocumentedInterest != null && _vmDocumentedInterest.VMState == eObjectState.Edit)
                    {
                        var selectedInterestCategories = _selectedInterestCategories?.OfType<TortenexPicklistEntry>();
                        _vmDocumentedInterest.DocumentedInterest.interest_category__v = SelectedEntriesCollectionToMultiPicklistString(selectedInterestCategories);
                    }

                    RaisePropertyChanged(nameof(SelectedInterestCategories));
                }
            }
        }

        public VMDIInterestCategory(VMDocumentedInterest parentViewModel)
        {
            _vmDocumentedInterest = parentViewModel;
            // Fills the list with the defaults, so entries are offered before
            // PopulateInterestCategoryPicklist is first called.
            DisplayInterestCategories.AddRange(GetDefaultInterestCategories());
        }
        
        /// <summary>
        /// Offers only the entries named in the semicolon string, looked up for the given object
        /// type and kept in the string's order. A name with no match is dropped, and a repeated
        /// name is added twice. For example, "A;X" with only A defined offers just A. A null or
        /// empty string offers the defaults instead.
        /// </summary>
        public void PopulateInterestCategoryPicklist(string interestCategories, string scientificInterestObjectTypeId)
        {
            DisplayInterestCategories.Clear();
            // Splitting an empty string yields one empty element, so empty input is checked
            // directly and takes the default branch.
            var categories = interestCategories?.Split(";");
            if (!string.IsNullOrEmpty(interestCategories) && categories.Any())
            {
                var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
                var field = metadataProvider.GetObjectField("interest_category__v", "scientific_interest__v", true);
                // If the field is missing, the list stays empty here rather than falling back to
                // the defaults.
                if (field != null)
                {
                    var picklistEntries = metadataProvider.GetTortenexPicklistEntries(field, "scientific_interest__v", scientificInterestObjectTypeId);
                    foreach (var interestCategoryValue in categories)
                    {
                        var picklistEntry = picklistEntries.FirstOrDefault(x => x.Value == interestCategoryValue);
                        if (picklistEntry != null)
                        {
                            DisplayInterestCategories.Add(picklistEntry);
                        }
                    }
                }
            }
            else
            {
                DisplayInterestCategories.AddRange(GetDefaultInterestCategories());
            }

            // The new list always passes the reference check in the setter. In Edit state, this
            // sets the parent's interest_category__v to an empty string.
            SelectedInterestCategories = new List<TortenexPicklistEntry>();
        }

        /// <summary>
        /// Splits on semicolons and skips empty pieces, so "A;;B;" yields two entries in that
        /// order. Each value is matched against the entries currently offered. A value that is not
        /// offered gets a new entry built from the raw value, so it is kept rather than dropped.
        /// </summary>
        public List<TortenexPicklistEntry> MultiPicklistStringToCollection(string multiPicklistString)
        {
            var resultEntries = new List<TortenexPicklistEntry>();
            var picklistEntries = multiPicklistString?.Split(";") ?? Array.Empty<string>();

            for (int i = 0; i < picklistEntries.Length; ++i)
            {
                var entryValue = picklistEntries[i];

                if (!string.IsNullOrEmpty(entryValue))
                {
                    var matchingEntry = DisplayInterestCategories.FirstOrDefault(x => x.Value == entryValue) ?? new TortenexPicklistEntry(entryValue, entryValue, false);
                    resultEntries.Add(matchingEntry);
                }
            }

            return resultEntries;
        }

        /// <summary>
        /// Joins the entries' values with semicolons: values A, B and C give "A;B;C". A null or
        /// empty sequence gives an empty string.
        /// </summary>
        private static string SelectedEntriesCollectionToMultiPicklistString(IEnumerable<TortenexPicklistEntry> selectedEntries)
        {
            var entryString = string.Empty;
            var selectedEntriesList = selectedEntries?.ToList();
            if (selectedEntriesList == null || !selectedEntriesList.Any())
            {
                return entryString;
            }

            foreach (var entry in selectedEntriesList)
            {
                entryString = string.IsNullOrEmpty(entryString) ? entry.Value : string.Format(_multiPicklistStringFormat, entryString, entry.Value);
            }

            return entryString;
        }
        
        /// <summary>
        /// Same joining over the entries' labels with ", ": labels Alpha and Beta give "Alpha,
        /// Beta".
        /// </summary>
        private static string SelectedEntriesCollectionToCommaSeparatedString(IEnumerable<TortenexPicklistEntry> selectedEntries)
        {
            var entryString = string.Empty;
            var selectedEntriesList = selectedEntries?.ToList();
            if (selectedEntriesList == null || !selectedEntriesList.Any())
            {
                return entryString;
            }

            foreach (var entry in selectedEntriesList)
            {
                entryString = string.IsNullOrEmpty(entryString) ? entry.Label : string.Format(_commaSeperatedStringFormat, entryString, entry.Label);
            }

            return entryString;
        }

        
        /// <summary>
        /// Loads the entries of interest_category__v on scientific_interest__v with no object type
        /// id. When the field is missing, it returns an empty list rather than null, so callers can
        /// pass the result straight to AddRange.
        /// </summary>
        private IReadOnlyList<TortenexPicklistEntry> GetDefaultInterestCategories()
        {
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var field = metadataProvider.GetObjectField("interest_category__v", "scientific_interest__v", true);
            if (field == null)
            {
                return Array.Empty<TortenexPicklistEntry>();
            }

            return metadataProvider.GetTortenexPicklistEntries(field, "scientific_interest__v", null);
        }
    }
}

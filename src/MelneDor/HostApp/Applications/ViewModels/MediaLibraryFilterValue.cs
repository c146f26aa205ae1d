/*
 * Holds one selectable value of a media library filter as a reactive view model. The name, raw
 * value and undefined flag are fixed at construction, while selection and visibility can change
 * later and raise change notifications. Running the select command does not change IsSelected; it
 * only calls the SelectionChanged delegate, so the owner decides how selection changes. A subclass
 * adds a parsed local date or date-time for fields of those types.
 */
using System;

using MelneDor.Common.Applications.Infrastructure;

using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Tortenex.CrmDesktop.Common.Features;

using metadata = Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Localization;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class MediaLibraryFilterValue : ReactiveObject, IMediaLibraryFilterValue
    {
        public delegate void SelectionChangedDelegate();

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isSelected, value);
            }
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
        public bool IsUndefined { get; private set; }

        [Reactive]
        public bool IsVisible { get; set; }

        public SelectionChangedDelegate SelectionChanged { get; set; }
        /// <summary>
        /// Each read builds a new command bound to select, so whichever delegate is assigned when
        /// it runs is the one called.
        /// </summary>
        public RelayCommand SelectCmd => new RelayCommand(select);

        bool _isSelected;

        public MediaLibraryFilterValue(string name, object value, bool isSelected, bool isUndefined)
        {
            IsVisible = true;
            Name = name;
            Value = value;
            IsSelected = isSelected;
            IsUndefined = isUndefined;
        }

        void select()
        {
            SelectionChanged?.Invoke();
        }
    }

    public class MediaLibraryDateTimeFilterValue : MediaLibraryFilterValue
    {
        public MediaLibraryDateTimeFilterValue(string name, object value, bool isSelected, bool isUndefined, metadata.FieldType fieldType) : base(name, value, isSelected, isUndefined)
        {
            if (fieldType == metadata.FieldType.DateTime)
            {
                LocalValue = LocalizationHelper.convertDBStringToLocalDateTime(value?.ToString());
            }
            // For Date fields the text is parsed and the time part is dropped. A null or
            // unparsable value leaves LocalValue null, as does any field type other than Date or
            // DateTime.
            if (fieldType == metadata.FieldType.Date)
            {
                if (DateTime.TryParse(value?.ToString(), out DateTime d))
                {
                    LocalValue = d.Date;
                }
                else
                {
                    LocalValue = null;
                }
            }
        }

        public DateTime? LocalValue { get; private set; }
    }
}

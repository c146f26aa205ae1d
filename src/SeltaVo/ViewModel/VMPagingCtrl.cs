/*
 * Holds paging state for a list: a zero-based page index, a page size and a total item count, from
 * which it derives the item range, a localized range label and whether paging controls show and
 * which way navigation is allowed. Each setter raises change notifications for the derived
 * properties, and setting the total returns to the first page.
 */
using System;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class VMPagingCtrl : TortenexObservableObject
    {
        private int _pageIndex;
        public int PageIndex
        {
            get => _pageIndex;
            set
            {
                // Derived notifications are raised even when the index did not change, unlike
                // NumberOfItemsPerPage, which raises them only on a real change.
                SetProperty(ref _pageIndex, value);
                RaisePropertyChanged("PageLabel");
                RaisePropertyChanged("CanNavigateToPreviousPage");
                RaisePropertyChanged("CanNavigateToNextPage");
            }
        }

        private int _numberOfItemsPerPage;
        public int NumberOfItemsPerPage
        {
            get { return _numberOfItemsPerPage; }
            set
            {
                if (SetProperty(ref _numberOfItemsPerPage, value))
                {
                    RaisePropertyChanged("PageLabel");
                    RaisePropertyChanged("CanNavigateToPreviousPage");
                    RaisePropertyChanged("CanNavigateToNextPage");
                    RaisePropertyChanged("IsPagingVisible");
                }
            }
        }

        private int _totalItemCount;
        public int TotalItemCount
        {
            get { return _totalItemCount; }
            set
            {
                SetProperty(ref _totalItemCount, value);
                RaisePropertyChanged("IsPagingVisible");
                // Any assignment to the total, even of the same value, returns to the first page.
                PageIndex = 0;
            }
        }

        public void NavigateToNextPage()
        {
            if (CanNavigateToNextPage)
            {
                PageIndex = PageIndex + 1;
            }
        }

        public void NavigateToPreviousPage()
        {
            if (CanNavigateToPreviousPage)
            {
                PageIndex = PageIndex - 1;
            }
        }

        public string PageLabel
        {
            get
            {
                var first = $"{StartIndex + 1}";
                var last = $"{LastIndex + 1}";
                var total = $"{TotalItemCount}";
                // The catalog template receives first, last and total as arguments; the fallback
                // reads like "21-25 of 25".
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_MA_RANGE, MessageCatalogConstants.MSG_CAT_TABLET,
                    $"{first}-{last} of {total}", first, last, total);
            }
        }

        public int StartIndex => PageIndex * NumberOfItemsPerPage;
        /// <summary>
        /// Example: 25 items, 10 per page, PageIndex 2: StartIndex is 20 and LastIndex is min(24,
        /// 29) = 24, so the label shows items 21 to 25.
        /// </summary>
        public int LastIndex => Math.Min(TotalItemCount - 1, (PageIndex * NumberOfItemsPerPage) + NumberOfItemsPerPage - 1);

        public bool IsPagingVisible => TotalItemCount > NumberOfItemsPerPage;

        public bool CanNavigateToPreviousPage => PageIndex > 0;

        /// <summary>
        /// In the same example LastIndex 24 is not below 24, so there is no next page.
        /// </summary>
        public bool CanNavigateToNextPage => LastIndex < TotalItemCount - 1;
    }
}

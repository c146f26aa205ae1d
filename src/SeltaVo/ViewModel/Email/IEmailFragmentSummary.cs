namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// A fragment the user can add to an approved email (an approved document or a CLM presentation
    /// link): what the add-fragments list shows, selects, orders, marks as favourite and filters by.
    /// </summary>
    public interface IEmailFragmentSummary
    {
        string Id { get; set; }

        string FragmentName { get; set; }

        string Description { get; set; }

        bool Selected { get; set; }

        /// <summary>The position of the fragment among the selected ones.</summary>
        int SelectedOrder { get; set; }

        string Product { get; set; }

        string ProductID { get; set; }

        string DetailGroupId { get; set; }

        string EmailFragmentHTML { get; set; }

        EmailFragmentType FragmentType { get; }

        bool IsFavorite { get; set; }

        /// <summary>The value the fragment list's filter criteria are matched against.</summary>
        string FilterCriteriaEntry { get; }

        bool IsMatchingProduct(string productId);

        bool IsMatchingProductAndDetailGroup(string productId, string detailGroupId);

        bool IsMatchingField(string fieldName, object fieldValue);
    }
}

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  /// <summary>
  /// A cell of a lookup result row; LookupTypeTemplateSelector picks its template by the presentation
  /// type, and can hide the row's first cell.
  /// </summary>
  public interface ILookupField {
    LookupPresentationType LookupPresentationType { get; }

    /// <summary>Whether this is the first cell of its row.</summary>
    bool IsFirstItem { get; set; }

    /// <summary>The cell's value; VMLookup filters and sorts the header row by it.</summary>
    object Value { get; }

    /// <summary>The field a column sorts by, and this cell's text for that sort.</summary>
    string SortFieldName { get; }

    string SortValue { get; }
  }
}

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  /// <summary>
  /// A cell of a lookup result row; LookupTypeTemplateSelector picks its template by the presentation
  /// type, and can hide the row's first cell.
  /// </summary>
  public interface ILookupField {
    LookupPresentationType LookupPresentationType { get; }

    /// <summary>Whether this is the first cell of its row.</summary>
    bool IsFirstItem { get; set; }
  }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using SeltaVo.Model;
using Field = global::Metadata.SeltaVo.Metadata.VaultObject.Field;

namespace SeltaVo.ViewModel.Interfaces
{
    /// <summary>
    /// A view model that keeps per-field error messages for its record (VMBase, VMConsentSource);
    /// the view converters write and clear them as values are entered.
    /// </summary>
    public interface IFieldErrorSupport
    {
        SObject Model { get; }

        /// <summary>Key is the field name, value its error messages.</summary>
        Dictionary<string, ObservableCollection<string>> FieldErrors { get; set; }

        void SetFieldError(string fieldName, string msg);
        void SetFieldError(Field field, string msg);
        void ClearFieldError(string fieldName, string errorToClear = null);
        void ClearFieldError(Field field, string errorToClear = null);
        bool HasFieldError(string fieldName, string errorMessage = null);
        void RaiseFieldErrorChanged();
        void ClearFieldErrorCollection();
    }
}

/*
 * Wraps a suggestion tag model for display. The constructor reads the tag's object type reference
 * once and sets SuggestionTagType. On each access, TagBackgroundBrush and TagText read that type
 * to pick a theme brush and build a label from the model's references. Changing the model or the
 * type does not raise change notices for these two derived properties.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel.AccountPlan;

namespace SeltaVo.ViewModel.Suggestions {
    public class VMSuggestionTag : TortenexObservableObject {
        private MSuggestionTag _suggestionTagModel;
        public VMSuggestionTag() { }

        public VMSuggestionTag(MSuggestionTag suggestionTag) {
            SuggestionTagModel = suggestionTag;
            // Without an object_type__v reference, or when that reference is not an MObjectType,
            // SuggestionTagType keeps its default value.
            if(SuggestionTagModel != null && SuggestionTagModel.References != null && SuggestionTagModel.References.Keys.Contains("object_type__v")) {
                var objectType = SuggestionTagModel.References["object_type__v"] as MObjectType;
                if (objectType != null) {
                    // The product__v, driver__v and email_fragment__v API names get their own
                    // types, and any other name becomes Custom.
                    switch (objectType.Api_Name__v) {
                        case "product__v":
                            SuggestionTagType = SuggestionTagRecordType.Product;
                            break;
                        case "driver__v":
                            SuggestionTagType = SuggestionTagRecordType.Driver;
                            break;
                        case "email_fragment__v":
                            SuggestionTagType = SuggestionTagRecordType.EmailFragement;
                            break;
                        default:
                            SuggestionTagType = SuggestionTagRecordType.Custom;
                            break;
                    }
                }
            }
        }

        public MSuggestionTag SuggestionTagModel {
            get {
                return _suggestionTagModel;
            }
            set {
                _suggestionTagModel = value;
                // Only SuggestionTagModel is announced here, so bindings to TagText or
                // TagBackgroundBrush are not refreshed by this setter.
                RaisePropertyChanged("SuggestionTagModel");
            }
        }

        public SuggestionTagRecordType SuggestionTagType { get; set; }

        public Microsoft.UI.Xaml.Media.SolidColorBrush TagBackgroundBrush {
            get {
                // Types without a case, such as EmailFragement, get this new empty brush. The as
                // casts below yield null when the resource is not a SolidColorBrush.
                var brush = new Microsoft.UI.Xaml.Media.SolidColorBrush();
                switch (SuggestionTagType) {
                    case SuggestionTagRecordType.Product:
                        brush = Microsoft.UI.Xaml.Application.Current.Resources["SuggestionTagProductBackgroundBrush"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                        break;
                    case SuggestionTagRecordType.Driver:
                    // Driver and Custom tags share one background brush.
                    case SuggestionTagRecordType.Custom:
                        brush = Microsoft.UI.Xaml.Application.Current.Resources["SuggestionCustomTageBackground"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                        break;
                }
                return brush;
            }
        }

        public string TagText {
            get {
                // Types other than Product and Driver show an empty label.
                var name = string.Empty;
                switch (SuggestionTagType) {
                    case SuggestionTagRecordType.Product:
                        if (SuggestionTagModel.References != null) {
                            // A product with a non-empty detail group name shows both names; for
                            // example, product "A" and detail group "B" give "A | B". Otherwise
                            // only the product name is shown, and with no product__vr reference
                            // the label stays empty.
                            if (SuggestionTagModel.References.Keys.Contains("detail_group__vr") &&
                                !string.IsNullOrEmpty(SuggestionTagModel.References["detail_group__vr"].name__v) &&
                                SuggestionTagModel.References.Keys.Contains("product__vr")) {
                                name = SuggestionTagModel.References["product__vr"].name__v + " | " + SuggestionTagModel.References["detail_group__vr"].name__v;
                            }
                            else if (SuggestionTagModel.References != null && SuggestionTagModel.References.Keys.Contains("product__vr")) {
                                name = SuggestionTagModel.References["product__vr"].name__v;
                            }
                        }
                        break;
                    case SuggestionTagRecordType.Driver:
                        // The Driver label comes from the model's driver__v field rather than from
                        // its references.
                        name = SuggestionTagModel.driver__v;
                        break;
                }
                return name;
            }
        }
    }
}

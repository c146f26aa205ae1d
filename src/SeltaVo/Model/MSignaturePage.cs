/*
 * Holds a signature_page__v record whose fields notify listeners on change, and derives a display
 * label for its language. Each setter compares against the stored value first, so assigning an
 * equal value raises no RaisePropertyChanged call.
 */
using SeltaVo.Database;
using SeltaVo.Utils;
namespace SeltaVo.Model
{
	public class MSignaturePage : SObject
	{
		/// <summary>
		/// Equal to the literal the constructor assigns to SObjName; the two must be kept in step
		/// by hand.
		/// </summary>
		public const string sObjectName = "signature_page__v";

		public MSignaturePage()
		{
			this.SObjName = "signature_page__v";
		}
		public string disclaimer_country__v { get { return this._disclaimer_country__v; } set { if (this._disclaimer_country__v != value) {this._disclaimer_country__v = value; RaisePropertyChanged("disclaimer_country__v");}}} private string _disclaimer_country__v;
		public string disclaimer_text__v { get { return this._disclaimer_text__v; } set { if (this._disclaimer_text__v != value) {this._disclaimer_text__v = value; RaisePropertyChanged("disclaimer_text__v");}}} private string _disclaimer_text__v;
		public string language__v { get { return this._language__v; } set { if (this._language__v != value) {this._language__v = value; RaisePropertyChanged("language__v");}}} private string _language__v;
		public string signature_page__v { get { return this._signature_page__v; } set { if (this._signature_page__v != value) {this._signature_page__v = value; RaisePropertyChanged("signature_page__v");}}} private string _signature_page__v;
		public bool active__v { get { return this._active__v; } set { if (this._active__v != value) {this._active__v = value; RaisePropertyChanged("active__v");}}} private bool _active__v;
		public string TranslatedLabel
		{
			get
			{
				// A null or empty language code short-circuits to string.Empty, so the helper is
				// only called with a non-empty code, together with the inherited object_type__v.
				if (!string.IsNullOrEmpty(this.language__v))
				{
					return LanguageCodeHelpers.CodeNameToLanguage("signature_page__v", this.object_type__v, this.language__v, false);
				}
				return string.Empty;
			}
		}
	}
}

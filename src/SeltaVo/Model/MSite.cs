/*
 * Holds a site__v record with four string fields. Each setter assigns the value and calls
 * RaisePropertyChanged only when the new value differs from the stored one, so reassigning the
 * same URL or language raises nothing.
 */
using SeltaVo.Database;
namespace SeltaVo.Model
{
	public class MSite : SObject
	{
		public MSite()
		{
			this.SObjName = "site__v";
		}
		/// <summary>
		/// String != compares by value, so an equal but separate string instance still counts as
		/// unchanged.
		/// </summary>
		public string error_message__v { get { return this._error_message__v; } set { if (this._error_message__v != value) {this._error_message__v = value; RaisePropertyChanged("error_message__v");}}} private string _error_message__v;
		public string language__v { get { return this._language__v; } set { if (this._language__v != value) {this._language__v = value; RaisePropertyChanged("language__v");}}} private string _language__v;
		public string related_content__v { get { return this._related_content__v; } set { if (this._related_content__v != value) {this._related_content__v = value; RaisePropertyChanged("related_content__v");}}} private string _related_content__v;
		public string url__v { get { return this._url__v; } set { if (this._url__v != value) {this._url__v = value; RaisePropertyChanged("url__v");}}} private string _url__v;
	}
}

/*
 * Holds a stakeholder_publication__v record of five string fields. Each setter assigns the value
 * and calls RaisePropertyChanged only when the incoming value differs from the stored one.
 */
using SeltaVo.Database;
namespace SeltaVo.Model
{
	public class MStakeHolderPublication : SObject
	{
		public MStakeHolderPublication()
		{
			this.SObjName = "stakeholder_publication__v";
		}
		public string account_id__v { get { return this._account_id__v; } set { if (this._account_id__v != value) {this._account_id__v = value; RaisePropertyChanged("account_id__v");}}} private string _account_id__v;
		/// <summary>
		/// Every field here, including external_id__v, is a string, and null and empty count as
		/// different values, so changing null to "" still raises a notification.
		/// </summary>
		public string authorship_position__v { get { return this._authorship_position__v; } set { if (this._authorship_position__v != value) {this._authorship_position__v = value; RaisePropertyChanged("authorship_position__v");}}} private string _authorship_position__v;
		public string external_id__v { get { return this._external_id__v; } set { if (this._external_id__v != value) {this._external_id__v = value; RaisePropertyChanged("external_id__v");}}} private string _external_id__v;
		public string participant__v { get { return this._participant__v; } set { if (this._participant__v != value) {this._participant__v = value; RaisePropertyChanged("participant__v");}}} private string _participant__v;
		public string publication_id__v { get { return this._publication_id__v; } set { if (this._publication_id__v != value) {this._publication_id__v = value; RaisePropertyChanged("publication_id__v");}}} private string _publication_id__v;
	}
}

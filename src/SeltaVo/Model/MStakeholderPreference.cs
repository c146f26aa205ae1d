/*
 * Holds a stakeholder_preference__v record whose setters, unlike the other notifying models,
 * assign and call RaisePropertyChanged on every set, even when the value is unchanged.
 */
using SeltaVo.Database;
namespace SeltaVo.Model
{
	public class MStakeholderPreference : SObject
	{
		public MStakeholderPreference()
		{
			this.SObjName = "stakeholder_preference__v";
		}
		public string title__v { get { return this._title; } set { this._title = value; RaisePropertyChanged("title__v"); } } private string _title;
		public string type__v { get { return this._type; } set { this._type = value; RaisePropertyChanged("type__v"); } } private string _type;
		public string account__v { get { return this._account; } set { this._account = value; RaisePropertyChanged("account__v"); } } private string _account;
		/// <summary>
		/// value__v is a non-nullable int, so a record that never sets it reads as 0 rather than
		/// null.
		/// </summary>
		public int value__v { get { return this._value; } set { this._value = value; RaisePropertyChanged("value__v"); } } private int _value;
		public string record_type_name__v { get { return this._record_Type_Name; } set { this._record_Type_Name = value; RaisePropertyChanged("record_type_name__v"); } } private string _record_Type_Name;
	}
}

/*
 * Links a call to a documented interest under the object name call2_documented_interest__v,
 * storing both values through the base class's SetProperty.
 */
namespace SeltaVo.Model
{
	public class MCallDocumentedInterest : SObject
	{
		public MCallDocumentedInterest()
		{
			SObjName = "call2_documented_interest__v";
		}

		private string _call;
		public string call2__v
		{
			get { return _call; }
			set { SetProperty(ref this._call, value); }
		}
		
		private string _documentedInterest;
		public string documented_interest__v
		{
			get { return _documentedInterest; }
			set { SetProperty(ref this._documentedInterest, value); }
		}
	}
}

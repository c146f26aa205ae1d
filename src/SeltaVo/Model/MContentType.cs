/*
 * Models a content type record (content_type__v) whose single external ID raises a notification
 * when it changes.
 */
namespace SeltaVo.Model
{
	public class MContentType : SObject
	{
		private string _external_id__v;

		public MContentType()
		{
			SObjName = "content_type__v";
		}
	
		public string external_id__v
		{
			get => _external_id__v;
			set
			{
				if (_external_id__v != value)
				{
					_external_id__v = value;
					RaisePropertyChanged(nameof(external_id__v));
				}
			}
		}
	}
}

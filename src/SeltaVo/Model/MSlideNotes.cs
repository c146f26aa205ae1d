/*
 * Plain slide_notes__v record holding name, note text and a slide document reference, with no
 * change notification.
 */
using SeltaVo.Database;
namespace SeltaVo.Model
{
	public class MSlideNotes : SObject
	{
		public MSlideNotes()
		{
			this.SObjName = "slide_notes__v";
		}
		public string name__v { get; set; }
		public string notes__v { get; set; }
		public string slide_document__v { get; set; }
	}
}

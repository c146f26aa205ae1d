/*
 * Models a stored metadata definition record that carries layout id and name, object name, record
 * type and an XML text. Every setter compares with != and raises a notification named after the
 * field only when the value changes.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    public class MMetadataDefinition : SObject
    {
		public MMetadataDefinition()
		{
			SObjName = "metadata_definition__v";
		}

		private string _layout_id__v;
		public string layout_id__v
		{
			get => _layout_id__v;
			set
			{
				if (_layout_id__v != value)
				{
					_layout_id__v = value; RaisePropertyChanged("layout_id__v");
				}
			}
		}

		private string _layout_name__v;
		public string layout_name__v
		{
			get => _layout_name__v;
			set
			{
				if (_layout_name__v != value)
				{
					_layout_name__v = value; RaisePropertyChanged("layout_name__v");
				}
			}
		}

		private string _object_name__v;
		public string object_name__v
		{
			get => _object_name__v;
			set
			{
				if (_object_name__v != value)
				{
					_object_name__v = value; RaisePropertyChanged("object_name__v");
				}
			}
		}

		private string _record_type__v;
		public string record_type__v
		{
			get => _record_type__v;
			set
			{
				if (_record_type__v != value)
				{
					_record_type__v = value; RaisePropertyChanged("record_type__v");
				}
			}
		}

		/// <summary>
		/// Kept as raw text: nothing here parses or validates the XML.
		/// </summary>
		private string _xml__v;
		public string xml__v
		{
			get => _xml__v;
			set
			{
				if (_xml__v != value)
				{
					_xml__v = value; RaisePropertyChanged("xml__v");
				}
			}
		}
	}
}

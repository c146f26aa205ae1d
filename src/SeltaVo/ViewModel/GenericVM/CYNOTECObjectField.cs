/*
 * Presents data values through one shared field interface, so a view can bind Value, Label and
 * ControlWidth the same way whatever the value's source. One variant reads and writes a named
 * field on an SObject and takes its label from the field's metadata. Another reads and writes a
 * named property on an SObject and has a label set by its caller. The third keeps the value in its
 * own field. Every setter compares with != on object, which is reference inequality, so two
 * separate boxes of the same number still count as a change.
 */
using SeltaVo.Model;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.GenericVM
{
	public abstract class VMGenericFldBase : TortenexObservableObject, IGenericField
	{
		/// <summary>
		/// Width every field starts with until a caller or binding changes it.
		/// </summary>
		private double _controlWidth = 400.0;

		public bool IsFirstItem { get; set; }

		public virtual object Value { get; set; }

		public virtual string Label { get; set; }

		public virtual double ControlWidth
		{
			get
			{
				return _controlWidth;
			}
			set
			{
				// Notification fires only on a real change, so setting the same width again does
				// not make the layout run twice.
				if (_controlWidth != value)
				{
					_controlWidth = value;
					RaisePropertyChanged("ControlWidth");
				}
			}
		}
	}

	public class CYNOTECObjectField : VMGenericFldBase
	{
		protected SObject _sobj;

		protected Field _fld;

		public CYNOTECObjectField(SObject sobj, Field fld)
		{
			this._sobj = sobj;
			this._fld = fld;
		}

		public override object Value
		{
			get
			{
				// The value is read from the SObject on every get and is not cached, so changes
				// made directly on the SObject show up on the next read.
				return _sobj.GetValue(_fld.Name);
			}

			set
			{
				if (_sobj.GetValue(_fld.Name) != value)
				{
					_sobj.SetValue(_fld.Name, value);
					RaisePropertyChanged("Value");
				}
			}
		}

		public override string Label
		{
			get
			{
				return _fld.Label;
			}

			set
			{
				//cannot set label for SObject field
			}
		}
	}

	public class CYNOTECObjectPropertyField : VMGenericFldBase
	{
		protected SObject _sobj;

		protected string _Property;

		private string _label;

		/// <summary>
		/// The label stays null until a caller sets it; the constructor does not fill it in.
		/// </summary>
		public CYNOTECObjectPropertyField(SObject sobj, string propertyName)
		{
			this._sobj = sobj;
			this._Property = propertyName;
		}

		public override object Value
		{
			get
			{
				return _sobj.GetValue(_Property);
			}

			set
			{
				if (_sobj.GetValue(_Property) != value)
				{
					_sobj.SetValue(_Property, value);
					RaisePropertyChanged("Value");
				}
			}
		}

		public override string Label
		{
			get
			{
				return _label;
			}

			set
			{
                if (this._label != value)
                {
                    this._label = value;
                    RaisePropertyChanged("Label");
                }
			}
		}
	}

	public class VMUnBoundObjectField : VMGenericFldBase
	{
		/// <summary>
		/// This field's value and label live only here and are not written back to any SObject.
		/// </summary>
		private object _content;
		private string _label;

		public override object Value
		{
			get
			{
				return _content;
			}
			set
			{
				if (_content != value)
				{
					_content = value;
					RaisePropertyChanged("Value");
				}
			}
		}

		public override string Label
		{
			get
			{
				return _label;
			}
			set
			{
				if (_label != value)
				{
					_label = value;
					RaisePropertyChanged("Label");
				}
			}
		}
	}
}

/*
 * Represents an account list record stored as "account_list__v", whose only field of its own is an
 * icon name that notifies when it changes under ordinal comparison.
 */
using System;

namespace SeltaVo.Model
{
	public class MAccountList : SObject
    {
		private String _icon_name__v;

        public MAccountList()
        {
			// Set the name of the persistent S Object
			base.SObjName = "account_list__v";
		}

        public String icon_name__v
		{
			get { return _icon_name__v; }
			set
			{
				if (!string.Equals(_icon_name__v, value, StringComparison.Ordinal))
				{
					_icon_name__v = value;
					RaisePropertyChanged("icon_name__v");
				}
			}
		}
    }
}

/*
 * Picks a container style from the item's type and state. Account lookups and users get
 * DisabledStyle when not Enabled, and products used in the call or entities marked Attending get
 * DisabledStyle too. Every other item, including null or an unknown type, gets EndabledStyle.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;
using SeltaVo.View.Controls.Call;

namespace SeltaVo.View.Controls
{
	public class LookupContainerStyleSelector : StyleSelector
	{
		public Style EndabledStyle { get; set; }
		public Style DisabledStyle { get; set; }

		protected override Style SelectStyleCore(object item, DependencyObject container)
		{

			if (item is VMAccountLookup)
			{
				if (!((VMAccountLookup)item).Enabled)
				{
					return DisabledStyle;
				}
				else
				{
					return EndabledStyle;
				}
			}

			if (item is VMUser)
			{
				if (!((VMUser)item).Enabled)
				{
					return DisabledStyle;
				}
				else
				{
					return EndabledStyle;
				}
			}

			if(item is CallProduct)
			{
				// The flag works the other way here: a product that is UsedInCall is the one shown
				// as disabled.
				if (!((CallProduct)item).UsedInCall)
				{
					return EndabledStyle;
				}
				else
				{
					return DisabledStyle;
				}
			}

			if(item is VMCallEntity)
			{
				if (!((VMCallEntity)item).Attending)
				{
					return EndabledStyle;
				}
				else
				{
					return DisabledStyle;
				}
			}
			return EndabledStyle;
		}
	}
}

/*
 * A NavigationView that can strip and restore the border and corner rounding of its template part
 * "ContentGrid". OnApplyTemplate saves the template's own values, and HideContentBorder either
 * zeroes them or puts them back.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Tortenex.CrmDesktop.Views.Controls;

public class NavigationViewEx : NavigationView
{
	Grid _contentGrid;
	Thickness _contentGridBorderThicknes;
	CornerRadius _contentGridBorderCornerRadius;
	protected override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		// If the template has no ContentGrid, the field stays null and HideContentBorder does
		// nothing.
		if (GetTemplateChild("ContentGrid") is Grid grid)
		{
			_contentGrid = grid;
			_contentGridBorderThicknes = _contentGrid.BorderThickness;
			_contentGridBorderCornerRadius = _contentGrid.CornerRadius;
		}
	}
	public void HideContentBorder(bool isHide)
	{
		if (_contentGrid is null) return;
		if (isHide is true)
		{
			_contentGrid.BorderThickness = new Thickness(0);
			_contentGrid.CornerRadius = new CornerRadius(0);
		}
		else
		{
			_contentGrid.BorderThickness = _contentGridBorderThicknes;
			_contentGrid.CornerRadius = _contentGridBorderCornerRadius;
		}
	}
}

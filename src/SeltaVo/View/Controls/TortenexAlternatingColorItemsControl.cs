/*
 * Paints each item container with one of two brushes, chosen by the container's index when the
 * container is prepared. Even indexes (0, 2, …) get AlternateBackground and odd ones get
 * PrimaryBackground, so the first row uses the alternate brush. Panels, controls and content
 * presenters are coloured; other container types are left alone.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using SeltaVo.View.Controls.ConnectedMode;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.Controls
{
	public class TortenexAlternatingColorItemsControl : ItemsControl
	{
		public static readonly DependencyProperty PrimaryBackgroundProperty =
			DependencyProperty.Register("PrimaryBackground", typeof(Brush), typeof(TortenexAlternatingColorItemsControl),
				new PropertyMetadata(new SolidColorBrush(Colors.White)));

		public static readonly DependencyProperty AlternateBackgroundProperty =
			DependencyProperty.Register("AlternateBackground", typeof(Brush), typeof(TortenexAlternatingColorItemsControl),
				new PropertyMetadata(Application.Current.Resources["ColorC"] as SolidColorBrush));

		public Brush PrimaryBackground
		{
			get { return (Brush)GetValue(PrimaryBackgroundProperty); }
			set { SetValue(PrimaryBackgroundProperty, value); }
		}

		public Brush AlternateBackground
		{
			get { return (Brush)GetValue(AlternateBackgroundProperty); }
			set { SetValue(AlternateBackgroundProperty, value); }
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			// With either brush null, no background is set, so containers keep whatever background
			// they already had.
			if (PrimaryBackground == null || AlternateBackground == null)
			{
				return;
			}

			if (element is Panel || element is Control || element is ContentPresenter)
			{
				// IndexFromContainer gives the container's position among the items, for example
				// index 3 gives 3 % 2 = 1, so that row gets PrimaryBackground.
				int index = IndexFromContainer(element);

				Brush bgBrush = null;
				if (index % 2 == 0)
				{
					bgBrush = AlternateBackground;
				}
				else
				{
					bgBrush = PrimaryBackground;
				}

				if (element is Panel)
				{
					((Panel)element).Background = bgBrush;
					return;
				}

				if(element is Control)
				{
					((Control)element).Background = bgBrush;
					return;
				}

				if(element is ContentPresenter)
				{
					((ContentPresenter)element).Background = bgBrush;
					return;
				}
			}
		}
	}
}

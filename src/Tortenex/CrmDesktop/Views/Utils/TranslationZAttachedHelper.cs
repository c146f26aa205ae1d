/*
 * Exposes the Z component of a UIElement's Translation as an attached double property, so an
 * element's depth offset is set through a property value.
 */
using System;
using System.Numerics;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Animation;
namespace Tortenex.CrmDesktop.Views.Utils
{
		public class TranslationZAttachedHelper
		{
			public static void SetTranslationZ(DependencyObject element, double value)
			{
				element.SetValue(TranslationZProperty, value);
			}

			public static double GetTranslationZ(DependencyObject element)
			{
				return (double)element.GetValue(TranslationZProperty);
			}

			public static readonly DependencyProperty TranslationZProperty =
				DependencyProperty.RegisterAttached("TranslationZ", typeof(double), typeof(TranslationZAttachedHelper),
					new PropertyMetadata(0.0, OnTranslationZChanged));

			private static void OnTranslationZChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
				if (d is UIElement element)
				{
					// Copies the current vector and replaces only Z, keeping X and Y, after
					// narrowing the double to float. Elements that are not UIElements are ignored,
					// and with the 0.0 default the callback runs only once a different value is
					// set.
					Vector3 translation = element.Translation;
					translation.Z = Convert.ToSingle(e.NewValue);
					element.Translation = translation;
				}
			}

		}

}

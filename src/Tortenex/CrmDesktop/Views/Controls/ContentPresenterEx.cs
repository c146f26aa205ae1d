/*
 * Content presenter with a bindable TranslationZ value that is copied into the element's
 * Translation vector, so its depth can be set by binding.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT;

namespace Tortenex.CrmDesktop.Views.Controls
{
    /// <summary>
    /// Exists for the purpose of controlling TranslationZ binding without bugging
    /// up the nice and clean view model
    /// </summary>
    [GeneratedBindableCustomProperty()]
    public class ContentPresenterEx : ContentPresenter
    {
        #region Fields
        public static readonly DependencyProperty TranslationZProperty =
            DependencyProperty.Register("TranslationZ", typeof(double), typeof(ContentPresenterEx), new PropertyMetadata(0d, OnTranslationZChanged));
        #endregion

        #region Properties
        public double TranslationZ
        {
            get => (double) GetValue(TranslationZProperty);
            set => SetValue(TranslationZProperty, value);
        }
        #endregion

        #region Methods
        private static void OnTranslationZChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // X and Y stay 0 and the double is narrowed, so 16.0 becomes (0, 0, 16f). The callback
            // only runs on change, so the default 0 is never applied here.
            if (d is UIElement presenter)
                presenter.Translation = new(0, 0, Convert.ToSingle(e.NewValue));
        }
        #endregion
    }
}

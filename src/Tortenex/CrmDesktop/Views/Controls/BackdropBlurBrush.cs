/*
 * Composition brush that blurs whatever is drawn behind the element it paints. OnConnected builds
 * the effect brush lazily from the compositor of the first registered IMediaLibraryWindow that is
 * a Window, and OnDisconnected tears it down. BlurAmount changes are pushed into the live effect's
 * animatable property, so the blur changes without rebuilding the brush.
 */
using System.Linq;
using CommonServiceLocator;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace Tortenex.CrmDesktop.Views.Controls
{
    public class BackdropBlurBrush : XamlCompositionBrushBase
    {
        #region Fields
        /// <summary>
        /// Defaults to 0.0, which gives no visible blur until a value is set.
        /// </summary>
        public static readonly DependencyProperty BlurAmountProperty =
            DependencyProperty.Register("BlurAmount", typeof(double), typeof(BackdropBlurBrush), new PropertyMetadata(0.0, OnBlurAmountChanged));
        #endregion

        #region Properties
        public double BlurAmount
        {
            get => (double) GetValue(BlurAmountProperty);
            set => SetValue(BlurAmountProperty, value);
        }
        #endregion

        #region Methods
        private static void OnBlurAmountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Before connection CompositionBrush is null, so the change is skipped here;
            // OnConnected picks up the current BlurAmount instead.
            if (d is BackdropBlurBrush brush)
                if (brush.CompositionBrush is CompositionEffectBrush effectBrush)
                    effectBrush.Properties.InsertScalar("Blur.BlurAmount", (float) brush.BlurAmount);
        }
        #endregion

        #region Overrides
        protected override void OnConnected()
        {
            if (CompositionBrush is null)
            {
                // If no such window is registered, CompositionBrush stays null until a later
                // connection finds one.
                if (ServiceLocator.Current.GetAllInstances<IMediaLibraryWindow>().FirstOrDefault() is Window ownerWindow)
                {
                    Compositor compositor = ownerWindow.Compositor;

                    var blurEffect = new GaussianBlurEffect
                    {
                        Name = "Blur",
                        BlurAmount = (float) BlurAmount,
                        Source = new CompositionEffectSourceParameter("source")
                    };

                    // Listing "Blur.BlurAmount" as animatable is what lets OnBlurAmountChanged
                    // update it with InsertScalar; the string must match the effect Name plus
                    // property name.
                    var effectFactory = compositor.CreateEffectFactory(blurEffect, new[] { "Blur.BlurAmount" });
                    CompositionBrush = effectFactory.CreateBrush();

                    if (CompositionBrush is CompositionEffectBrush effectBrush)
                    {
                        effectBrush.SetSourceParameter("source", compositor.CreateBackdropBrush());
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the field makes the next OnConnected build a fresh brush.
        /// </summary>
        protected override void OnDisconnected()
        {
            CompositionBrush?.Dispose();
            CompositionBrush = null;
        }
        #endregion
    }
}

/*
 * Wraps a Tapped event's arguments together with the converter parameter, so a bound handler
 * receives both the original event data and whatever object the binding supplied.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using System;

namespace SeltaVo.View.Converter
{
    public sealed class TappedArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null value passes through the cast as null; any other type than
            // TappedRoutedEventArgs throws.
            TappedRoutedEventArgs origArgs = (TappedRoutedEventArgs)value;
            // The converter parameter, not the tapped element, becomes Sender, so Sender is
            // whatever object the binding passes in.
            return TortenexTappedRoutedEventArgs.CreateFromTappedArgs( parameter, origArgs );
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    /// <summary>
    /// Holds the pair built by TappedArgsConverter; both properties stay settable after creation.
    /// </summary>
    public class TortenexTappedRoutedEventArgs
    {
        public object Sender { get; set; }
        public TappedRoutedEventArgs OrigArgs { get; set; }

        public static TortenexTappedRoutedEventArgs CreateFromTappedArgs( object sender, TappedRoutedEventArgs args )
        {
            return new TortenexTappedRoutedEventArgs { OrigArgs = args, Sender = sender };
        }
    }

}

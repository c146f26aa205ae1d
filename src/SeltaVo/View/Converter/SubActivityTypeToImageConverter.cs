/*
 * Maps a SubActivityType value to a new UI element for timeline rows. Warning, Case and Note
 * become DSIcon controls, BulletedList becomes a FontIcon, and the remaining mapped types become a
 * 16 by 16 Image whose source points at a packaged ms-appx asset. Styles are read from
 * Application.Current.Resources on each call, so the named style keys must exist in the
 * application's resources. Input that is not a SubActivityType, or a type with no mapping, yields
 * null, so the bound slot shows nothing.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.ViewModel.Account.Overview;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;

namespace SeltaVo.View.Converter
{
    public sealed class SubActivityTypeToImageConverter : IValueConverter
    {
        /// <summary>
        /// Builds a fresh element on every call instead of caching one, since a XAML element can
        /// sit in only one parent at a time and each bound row needs its own instance.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            SubActivityType subActivityToConvert;
            // The pattern check also screens out null and boxed values of other types before the
            // unboxing cast below.
            if ( value is SubActivityType )
            {
                subActivityToConvert = (SubActivityType)value;
            }
            else
            {
                return null;
            }

            // The outer switch handles the types drawn as controls with their own styling; every
            // other type drops into the default branch and is resolved to an image source.
            switch ( subActivityToConvert )
            {
                // Warning uses the timeline warning style, unlike Case and Note, which share the
                // general timeline DSIcon style.
                case SubActivityType.Warning:
                    {
                        return new DSIcon() { DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.Icon_triangularwarning, Style = Application.Current.Resources["TimelineWarningIconStyle"] as Style };
                    }
                case SubActivityType.Case:
                    {
                        return new DSIcon() { DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.Case, Style = Application.Current.Resources["TimelineDSIconStyle"] as Style };
                    }
                case SubActivityType.Note:
                    {
                        return new DSIcon() { DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.Note, Style = Application.Current.Resources["TimelineDSIconStyle"] as Style };
                    }
                case SubActivityType.BulletedList:
                {
                    // The glyph is a character code in the font set by TimelineFontIconStyle, so
                    // changing that style's font can change what this icon shows.
                    return new FontIcon() { Glyph = "\uE8FD", Style = Application.Current.Resources["TimelineFontIconStyle"] as Style };
                }
                default:
                    {
                        // Stays null when the inner switch has no case for the value, which the
                        // check after the switch turns into a null result.
                        ImageSource imageSource = null;
                        // Switches on the same value again so that all image-based types share one
                        // Image construction at the end.
                        switch ( subActivityToConvert )
                        {
                            case SubActivityType.Address:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-icon-pin.svg"));
                                    break;
                                }
                            case SubActivityType.Building:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-call-child.svg"));
                                    break;
                                }
                            case SubActivityType.Product:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-icon-detailing.svg"));
                                    break;
                                }
                            case SubActivityType.Samples:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-icon-product.svg"));
                                    break;
                                }
                            case SubActivityType.Disc:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-icon-dot.svg"));
                                    break;
                                }
                            case SubActivityType.Document:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-file.svg"));
                                    break;
                                }
                            case SubActivityType.EmailAddress:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-email.svg"));
                                    break;
                                }
                            // Bounce, Click, Download, EmailOpen, DNE, View and Delivered take
                            // their icons from the Consent Capture Icons folder; the other image
                            // cases use the Timeline or Assets folders.
                            case SubActivityType.Bounce:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Consent Capture Icons/crmIosIconOthersMailBounced.svg"));
                                    break;
                                }
                            case SubActivityType.Click:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Consent Capture Icons/crmIosIconOthersMailClicked.svg"));
                                    break;
                                }
                            case SubActivityType.Download:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Consent Capture Icons/crmIosIconOthersMailDownloaded.svg"));
                                    break;
                                }
                            case SubActivityType.EmailOpen:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Consent Capture Icons/crmIosIconMailOpened.svg"));
                                    break;
                                }
                            case SubActivityType.DNE:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Consent Capture Icons/crmIosIconOthersMailUnsubscribe.svg"));
                                    break;
                                }
                            case SubActivityType.View:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Consent Capture Icons/crmIosIconOthersMailViewed.svg"));
                                    break;
                                }
                            case SubActivityType.Globe:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-web.svg"));
                                    break;
                                }
                            case SubActivityType.Mail:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-mailbox.svg"));
                                    break;
                                }
                            case SubActivityType.Phone:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-phone.svg"));
                                    break;
                                }
                            case SubActivityType.Calendar:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-datetime.svg"));
                                    break;
                                }
                            case SubActivityType.Ship:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-order-ship.svg"));
                                    break;
                                }
                            case SubActivityType.Person:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-person.svg"));
                                    break;
                                }
                            case SubActivityType.CoBrowse:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Timeline/crm-win-glyph-clm-cobrowse.svg"));
                                    break;
                                }
                            // Blank is the one case loaded as a PNG through BitmapImage; all other
                            // image cases are SVGs loaded through SvgImageSource.
                            case SubActivityType.Blank:
                                {
                                    imageSource = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_blank.png"));
                                    break;
                                }
                            case SubActivityType.Delivered:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Consent Capture Icons/crmIosIconMailSent.svg"));
                                    break;
                                }
                            case SubActivityType.Ellipse:
                                {
                                    imageSource = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm_win_glyph_ellipse.svg"));
                                    break;
                                }
                        }
                        // A type reaching here without a case in either switch returns null
                        // instead of an empty Image.
                        if ( imageSource != null )
                        {
                            // The size is fixed at 16 by 16 here, so SVG icons are drawn at that
                            // size whatever their own dimensions.
                            return new Image() { Source = imageSource, Width = 16, Height = 16 };
                        }
                        else
                        {
                            return null;
                        }
                    }
            }
        }

        /// <summary>
        /// One-way only; a two-way binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}

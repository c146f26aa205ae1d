/*
 * Border converters for consent detail views, each mapping a bound value to a Thickness, plus a
 * non-generic view base over VMDoubleOptInDetails. Two converters give the first child of its
 * parent collection no top border and every later child a top border of 1, so dividers sit between
 * items with none above the first. The other two map a bool either to a bottom border or to an
 * open-bottomed versus full frame. All are one-way and throw on ConvertBack.
 */
using Tortenex.CrmDesktop.Common.Services;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Logging;
using Tortenex.CrmDesktop.Views.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel.ConsentCapture;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Linq;

namespace SeltaVo.View.Controls.ConsentCapture
{
    public class ConsentLineItemBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null ||
                !(value is VMConsentLine))
            {
                return new Thickness(0, 0, 0, 0);
            }
            VMConsentLine consentLine = (VMConsentLine)value;
            // The parent group is found by matching its GroupName to the line's GroupLabel and
            // taking the first match; with no match the line gets no border.
            VMConsentGroup consentGroup = consentLine.ConsentSource.Groups.FirstOrDefault(x => x.GroupName == consentLine.GroupLabel);
            if (consentGroup == null)
            {
                return new Thickness(0);
            }
            // This is a reference check against the group's first line: for Lines [a, b], a gives
            // Thickness(0) and b gives a top border of 1.
            if (consentGroup.Lines.Count > 0 && consentGroup.Lines[0] == consentLine)
            {
                return new Thickness(0);
            }
            else
            {
                return new Thickness(0, 1, 0, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
    public class ConsentSourceItemBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null ||
                !(value is VMConsentSource))
            {
                return new Thickness(0, 0, 0, 0);
            }
            VMConsentSource consentSource = (VMConsentSource)value;
            VMConsentType consentType = consentSource.VMConsentType;
            // The parent is the source's VMConsentType, and only its first ChannelSources entry
            // goes without a top border.
            if (consentType.ChannelSources.Count > 0 && consentType.ChannelSources[0] == consentSource)
            {
                return new Thickness(0);
            }
            else
            {
                return new Thickness(0, 1, 0, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
    public class ConsentSourceBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null ||
                !(value is bool))
            {
                return new Thickness(0);
            }
            // true draws a single bottom border of 1; false, null or a non-bool value draws none.
            if ((bool)value)
            {
                return new Thickness(0, 0, 0, 1);
            }
            else
            {
                return new Thickness(0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
    public class ConsentTypeToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The value is cast without a check, so it must be a bool; true leaves the bottom edge
            // open and false draws all four sides.
            return (bool)value ?
                       new Thickness(1, 1, 1, 0) :
                       new Thickness(1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Closes the generic ViewBase over VMDoubleOptInDetails as a non-generic type with no members
    /// of its own.
    /// </summary>
    public class ViewDoubleOptinDetailsViewBase : ViewBase<VMDoubleOptInDetails> { }
}

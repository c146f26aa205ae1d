/*
 * Holds any object in a registered dependency property named Target, so a value can be set and
 * read through the dependency property system.
 */
using System;
using SeltaVo.Metadata;
using Microsoft.UI.Xaml;
using SeltaVo.Model;

namespace SeltaVo.ViewModel
{
    public class BindingEvaluator : DependencyObject
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(Object), typeof(BindingEvaluator), null);

        public Object Target
        {
            get { return GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }
    }
}

/*
 * Three delegate types. ChildNameTapped has the (object, RoutedEventArgs) shape but is still a
 * distinct type, so an instance of it does not convert to RoutedEventHandler.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
    public delegate void BackButtonClick();

    public delegate void ChildNameTapped(object sender, RoutedEventArgs e);

    public delegate void SelectionChange(List<MyKeyValue> selectedResult);
}

/*
 * Wraps a WinUI ContentDialog with a title, a text body and up to three buttons styled from
 * application resources, and shows or hides it on request. The constructor builds the whole dialog
 * once on App.XamlRoot. ShowAsync and Show both display it and, instead of throwing, write a
 * failure to the activity log; Show also returns which button closed the dialog.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Vanara.PInvoke;

namespace SeltaVo.View.Controls;

public class TortenexContentDialog
{
    private readonly ContentDialog _ContentDialog;

    public TortenexContentDialog(
        string          headerText, 
        string          bodyText,
        string          primaryText,
        System.Windows.Input.ICommand primaryCommand,

        string          closeText,

        string          secondaryText = null,
        System.Windows.Input.ICommand secondaryCommand = null
        )
    {
        // The secondary button is enabled only when secondaryText has non-whitespace content, so
        // null or blank text gives a two-button dialog; each button's command runs when that
        // button is pressed.
        _ContentDialog =
            new ContentDialog
            {
                XamlRoot                   = App.XamlRoot,
                HorizontalAlignment        = HorizontalAlignment.Center,
                VerticalAlignment          = VerticalAlignment.Center,
                Title                      = headerText,
                IsPrimaryButtonEnabled     = true,
                PrimaryButtonStyle         = Application.Current.Resources["ButtonActiveStandard"] as Style,
                PrimaryButtonText          = primaryText,
                PrimaryButtonCommand       = primaryCommand,
                CloseButtonStyle           = Application.Current.Resources["ButtonStandard"]       as Style,
                CloseButtonText            = closeText,
                IsSecondaryButtonEnabled   = !string.IsNullOrWhiteSpace(secondaryText),
                SecondaryButtonStyle       = Application.Current.Resources["ButtonStandard"] as Style,
                SecondaryButtonText        = secondaryText,
                SecondaryButtonCommand     = secondaryCommand,
                Content                    = new Microsoft.UI.Xaml.Controls.TextBlock
                                                {
                                                Text  = bodyText,
                                                Style = Application.Current.Resources["ModalDescriptionText"] as Style,
                                                Margin= new Thickness (0,10,0,0)
                                                }
            };
    }

    public async Task ShowAsync()
    {
        try
        {
            await _ContentDialog.ShowAsync();
        }
        catch (Exception ec)
        {
            // Only the class and method names are logged, with an empty message; the exception
            // itself goes no further.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IActivityLogWrapper>().WriteToActivityLog(nameof(TortenexContentDialog), $"ShowAsync", string.Empty);
        }
    }

    /// <summary>
    /// If showing fails, the result falls back to ContentDialogResult.None, so a failed show reads
    /// to the caller like a dismissal with no button chosen.
    /// </summary>
    public async Task<ContentDialogResult> Show()
    {
        try
        {
            return await _ContentDialog.ShowAsync();
        }
        catch (Exception ec)
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IActivityLogWrapper>().WriteToActivityLog(nameof(TortenexContentDialog), $"Show", string.Empty);
        }
        return ContentDialogResult.None;
    }

    public void Hide()
    {
        _ContentDialog.Hide();
    }

}

using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace ClmPlayer.Utils;

/// <summary>
/// Shows a message with a single OK button in a content dialog on the given window's XamlRoot.
/// </summary>
public class ShowMessage : IShowMessage
{
    private readonly IMessageService _messageService;

    public ShowMessage(IMessageService messageService)
    {
        _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
    }

    public async void ShowOKMessage(string msg, XamlRoot sender, string title = null)
    {
        var dialog = new ContentDialog
        {
            Title = title,
            Content = msg,
            CloseButtonText = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"),
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = sender
        };

        try
        {
            await dialog.ShowAsync();
        }
        catch (Exception)
        {
            // Another content dialog is already open on this root: the message is not shown twice.
        }
    }
}

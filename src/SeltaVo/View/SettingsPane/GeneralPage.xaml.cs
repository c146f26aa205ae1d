/*
 * Builds the log-level choices for a settings page in code and ties them to the shared Logger. The
 * constructor fills the combo box with five localized entries, each tagged with a LoggingLevel,
 * selects the entry matching Logger.Instance.Level, and only then subscribes to SelectionChanged.
 * Later user picks set the logger level and store it through TortenexOptions.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Linq;
using Tortenex.CrmDesktop.Common;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.SettingsPane;
using Windows.Foundation.Diagnostics;

namespace SeltaVo.View.SettingsPane;

public sealed partial class GeneralPage : UserControl 
{  
    public VMGeneralPage VM { get; private set; } = new();

    public GeneralPage()
    {
        this.InitializeComponent();
        this.InitLogLevelCombo();
    }

    private void InitLogLevelCombo()
    {
        // The None entry carries LoggingLevel.Critical as its tag. Each entry's text comes from
        // the message catalog, with the English default as fallback.
        LogLevelCombo.Items.Add(new ComboBoxItem()
        {
            Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NONE, MessageCatalogConstants.MSG_CAT_TABLET, "None"),
            Tag = LoggingLevel.Critical
        });
        LogLevelCombo.Items.Add(new ComboBoxItem()
        {
            Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "Errors"),
            Tag = LoggingLevel.Error
        });
        LogLevelCombo.Items.Add(new ComboBoxItem()
        {
            Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_WARNINGS, MessageCatalogConstants.MSG_CAT_TABLET, "Warnings"),
            Tag = LoggingLevel.Warning
        });
        LogLevelCombo.Items.Add(new ComboBoxItem()
        {
            Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INFORMATIONAL, MessageCatalogConstants.MSG_CAT_TABLET, "Informational"),
            Tag = LoggingLevel.Information
        });
        LogLevelCombo.Items.Add(new ComboBoxItem()
        {
            Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL, MessageCatalogConstants.MSG_CAT_TABLET, "Verbose"),
            Tag = LoggingLevel.Verbose
        });

        LoggingLevel selectedLogLevel = Logger.Instance.Level;
        // If the current level matches no tag, FirstOrDefault returns null and the combo starts
        // with nothing selected.
        LogLevelCombo.SelectedItem = LogLevelCombo.Items
            .FirstOrDefault(x => (LoggingLevel)((ComboBoxItem)x).Tag == selectedLogLevel);
        
        // Subscribing after the initial selection keeps that programmatic assignment from writing
        // the option back.
        LogLevelCombo.SelectionChanged += (sender, arg) =>
        {
            if (LogLevelCombo.SelectedItem is ComboBoxItem item)
            {
                LoggingLevel selectedLevel = (LoggingLevel)item.Tag;
                // set vault_settings vod_setting.LogLevel so user selection preserved 
                Logger.Instance.Level = selectedLevel;
                // The level is applied to the logger first, then converted with
                // Logger.LoggingLevelToVoption and written under the LogLevel key.
                TortenexOptions.updateVodOption("LogLevel", Logger.LoggingLevelToVoption(selectedLevel));
            }
        };
    }    
}

/*
 * A view model for a prompt with up to three buttons, each with a command, visibility and title.
 * It also holds a window title, title and message. DialogResult gives the outcome: None, Yes, No
 * or Cancel.
 */
namespace MelneDor.Common.Applications.Interfaces;

public interface IUserPromptVM
{
    MelneDor.Common.Applications.Metadata.DialogResult DialogResult { get; }
    System.Windows.Input.ICommand Button1Command { get; set; }
    System.Windows.Input.ICommand Button2Command { get; set; }
    System.Windows.Input.ICommand Button3Command { get; set; }
    bool IsButton1Visible { get; set; }
    bool IsButton2Visible { get; set; }
    bool IsButton3Visible { get; set; }
    string Button1Title { get; set; }
    string Button2Title { get; set; }
    string Button3Title { get; set; }
    string WindowTitle { get; set; }
    string Title { get; set; }
    string Message { get; set; }
}

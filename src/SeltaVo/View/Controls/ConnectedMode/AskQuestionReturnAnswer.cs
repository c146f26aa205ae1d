using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.ConnectedMode
{
    /// <summary>
    /// Asks the user a question with a yes and a no button; the answer is true for yes.
    /// </summary>
    public class AskQuestionReturnAnswer : ContentDialog
    {
        public AskQuestionReturnAnswer(string question, string yesText, string noText)
        {
            Content = new TextBlock { Text = question, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap };
            PrimaryButtonText = yesText;
            CloseButtonText = noText;
            DefaultButton = ContentDialogButton.Primary;
        }

        public async Task<bool> ShowAndWaitForResponse()
        {
            XamlRoot ??= App.XamlRoot;
            return await ShowAsync() == ContentDialogResult.Primary;
        }
    }
}

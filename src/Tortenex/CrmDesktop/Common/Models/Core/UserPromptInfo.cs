/*
 * Carries what a dialog needs to show: title, message, and up to three buttons, each with text, a
 * command and a command parameter. Custom content and a red-primary flag can be changed after
 * construction. The parameterless constructor is paired with init setters for Title and Message
 * only, so such a prompt has no button text and both optional buttons are off.
 */
using System.Windows.Input;

namespace Tortenex.CrmDesktop.Common.Models.Core;

/// <summary>
/// Model that holds <see cref="ContentDialog"/> structure
/// </summary>
public class UserPromptInfo
{
    /// <summary>
    /// init lets an object initializer set this after the parameterless constructor; it cannot
    /// change later.
    /// </summary>
    public string Title { get; init; }
    public string Message { get; init; }
    /// <summary>
    /// Get-only, so only the text-taking constructors set it; it is null for a prompt built with
    /// the parameterless constructor.
    /// </summary>
    public string CloseButtonText { get; }

    public ICommand CloseButtonCommand { get; }
    public object CloseButtonCommandParameter { get; }

    /// <summary>
    /// False unless a constructor enables it: the option constructor always does, and the long
    /// constructor does only when asked.
    /// </summary>
    public bool IsPrimaryButtonEnabled { get; }
    public string PrimaryButtonText { get; }
    public ICommand PrimaryButtonCommand { get; }
    public object PrimaryButtonCommandParamter { get; }

    public bool IsSecondaryButtonEnabled { get; }
    public string SecondaryButtonText { get; }
    public ICommand SecondaryButtonCommand { get; }
    public object SecondaryButtonCommandParamter { get; }

    /// <summary>
    /// Settable at any time, unlike the button members.
    /// </summary>
    public object CustomContent { get; set; }

    public bool IsPrimaryButtonRed { get; set; }

    /// <summary>
    /// A prompt whose texts are set by an object initializer (AuthService's session prompt).
    /// </summary>
    public UserPromptInfo()
    {
    }

    /// <summary>
    /// Basic message construction
    /// </summary>
    public UserPromptInfo(string title, string message, string closeButtonText)
    {
      this.Title = title;
      this.Message = message;
      this.CloseButtonText = closeButtonText;
    }

    /// <summary>
    /// Construction of prompt with option
    /// </summary>
    public UserPromptInfo(string title, string message, string closeButtonText, string primaryButtonText, ICommand primaryButtonCommand = default, object primaryButtonCommandParamter = default)
    {
      this.Title = title;
      this.Message = message;
      this.CloseButtonText = closeButtonText; 
      // Enabled even when primaryButtonText or primaryButtonCommand is null.
      this.IsPrimaryButtonEnabled = true;
      this.PrimaryButtonText = primaryButtonText;
      this.PrimaryButtonCommand = primaryButtonCommand;
      this.PrimaryButtonCommandParamter = primaryButtonCommandParamter;
    }

    /// <summary>
    /// Longer form constructor for anything that needs special treatment
    /// </summary>
    public UserPromptInfo(string title, string message, string closeButtonText, ICommand closeButtonCommand = default, object closeButtonCommandParameter = default, bool isPrimaryButtonEnabled = default, string primaryButtonText = default, ICommand primaryButtonCommand = default, object primaryButtonCommandParamter = default, bool isSecondaryButtonEnabled = default, string secondaryButtonText = default, ICommand secondaryButtonCommand = default, object secondaryButtonCommandParamter = default)
    : this(title,  message, closeButtonText)
    {
      // The chained basic constructor has already set title, message and close text; the remaining
      // members are filled in here.
      this.CloseButtonCommand = closeButtonCommand;
      this.CloseButtonCommandParameter = closeButtonCommandParameter;
      // Defaults to false, so a caller of this constructor who passes primary-button text must
      // also pass true to enable it.
      this.IsPrimaryButtonEnabled = isPrimaryButtonEnabled;
      this.PrimaryButtonText = primaryButtonText;
      this.PrimaryButtonCommand = primaryButtonCommand;
      this.PrimaryButtonCommandParamter = primaryButtonCommandParamter;
      // The secondary button is set only by this constructor; every other constructor leaves it
      // disabled.
      this.IsSecondaryButtonEnabled = isSecondaryButtonEnabled;
      this.SecondaryButtonText = secondaryButtonText;
      this.SecondaryButtonCommand = secondaryButtonCommand;
      this.SecondaryButtonCommandParamter = secondaryButtonCommandParamter;
    }
  }

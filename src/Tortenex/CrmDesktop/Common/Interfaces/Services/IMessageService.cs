namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System.ComponentModel;

/// <summary>
/// MessageUpdateCount changes each time MessagesUpdated is called, so bindings know to fetch
/// translated texts again.
/// </summary>
public interface IMessageService : INotifyPropertyChanged
{
    int MessageUpdateCount { get; }

    void MessagesUpdated();

    /// <summary>
    /// Returns defaultValue when the named message is not found in the category.
    /// </summary>
    string GetMessageText(string name, string category, string defaultValue = null);

    /// <summary>
    /// The number of key messages (slides) of the presentation that are still new (IsNew set);
    /// 0 when the presentation is not found.
    /// </summary>
    int UnreadKeyMessageCount(string presentationId);
}

using System;
using System.Text;

namespace Tortenex.CrmDesktop.Universal;

/// <summary>
/// Exception extensions.
/// </summary>
public static class ExceptionExtensions
{
    /// <summary>
    /// Iterates over an exceptions inner exceptions appending the message to a string builder.
    /// </summary>
    /// <param name="ex">The exception this message is an extension of.</param>
    /// <param name="delimiter">The delimiter to use for each message.</param>
    /// <returns>A string builder of each message.</returns>
    public static string GetAllMessages(
        this Exception ex,
        string delimiter = "\r\n")
    {
        // The outer message comes first, then each inner message in nesting order; only the
        // InnerException chain is followed, so the other inners of an AggregateException are left
        // out.
        var messages = new StringBuilder(ex.Message);

        while (ex.InnerException is not null)
        {
            ex = ex.InnerException;
            _ = messages.Append($"{delimiter}{ex.Message}");
        }

        return messages.ToString();
    }
}

/*
 * An account row for sending a presentation: id, formatted name, primary address, primary practice
 * with a visibility flag, furigana and the account.
 */
using MelneDor.Common.Applications.Services;

namespace MelneDor.Common.Applications.Interfaces;

public interface ISendPresentationAccountVM
{
    string Id { get; }
    string FormattedName { get; }
    string PrimaryAddress { get; }
    string PrimaryPractice { get; }
    bool IsPrimaryPracticeVisible { get; }
    string Furigana { get; }
    Account Account { get; }
}

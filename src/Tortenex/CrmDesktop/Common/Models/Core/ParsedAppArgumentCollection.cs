/*
 * Wraps a start-up argument array as ParsedAppArgument objects kept in array order and answers
 * queries over them by predicate or by position. The two static factories build an activation URL
 * from a meeting request. That URL goes through the same parsing, so meeting parameters can be
 * read like a launched URL's. HasBeenProcessed is a settable flag that the class never sets
 * itself.
 */
using DataModelsShared.RemoteMeeting;
using System.Collections.ObjectModel;
using System.Text;

namespace Tortenex.CrmDesktop.Common.Models.Core;

public class ParsedAppArgumentCollection
{
  #region Properties

  public bool HasCustomAction => this._ParsedAppArguments.Any(x => x.IsCustomAppAction);
  public bool HasBeenProcessed { get; set; }

  public int ArgCount => this._ParsedAppArguments.Count;
  #endregion

  #region Fields

  /// <summary>
  /// Built from a null array, so it holds no arguments. It is one shared instance, and setting
  /// HasBeenProcessed on it changes the flag for every holder of Empty.
  /// </summary>
  public static ParsedAppArgumentCollection Empty { get; } = new(default);
  private ReadOnlyCollection<ParsedAppArgument> _ParsedAppArguments;

  #endregion

  #region Constructor

  public ParsedAppArgumentCollection(string[] args)
  {
    var allArguments = new List<ParsedAppArgument>();
    // A null array gives an empty collection; null elements inside the array still become
    // arguments, with IsNull set.
    if(args != default)
    {
      for(var index = 0; index < args.Length; ++index)
      {
        var argument = new ParsedAppArgument(index, args[index]);
        allArguments.Add(argument);
      }
    }

    this._ParsedAppArguments = new ReadOnlyCollection<ParsedAppArgument>(allArguments);
  }

  #endregion

  #region Methods

  public bool AnyArg(Func<ParsedAppArgument,bool> predicate)
  {
    return this._ParsedAppArguments.Any(predicate);
  }

  public ParsedAppArgument GetFirstOrDefaultArg()
  {
    return this._ParsedAppArguments.FirstOrDefault();
  }

  public ParsedAppArgument GetFirstOrDefaultArg(Func<ParsedAppArgument, bool> predicate)
  {
    return this._ParsedAppArguments.FirstOrDefault(predicate);
  }

  /// <summary>
  /// An index past the end returns null; a negative index throws ArgumentOutOfRangeException from
  /// the underlying collection.
  /// </summary>
  public ParsedAppArgument GetArgAt(int index)
  {
    return index < this._ParsedAppArguments.Count
      ? this._ParsedAppArguments[index]
      : default;
  }

  public int CountArgs(Func<ParsedAppArgument, bool> predicate)
  {
    return this._ParsedAppArguments.Count(predicate);
  }

  public string[] GetRawArgs()
  {
    // The constructor adds arguments in index order, so this returns them in their original order;
    // null arguments appear as null entries.
    return this._ParsedAppArguments.OrderBy(x => x.Index).Select(x => x.RawArgument).ToArray();
  }

  public string GetRawArgsConcat()
  {
    // Joins with " - ", e.g. { "", "x" } becomes " - x".
    return string.Join(" - ", this.GetRawArgs());
  }

  public static ParsedAppArgumentCollection FromStartMeetingRequest(StartMeetingRequest startMeetingRequest)
  {
    var sb = new StringBuilder(11);
    sb.Append("com.tortenex.vaultcrm://");
    sb.Append($"?m={startMeetingRequest.MeetingId}");
    sb.Append($"&c={startMeetingRequest.ObjectId}");
    sb.Append($"&uid={startMeetingRequest.UserId}");
    sb.Append($"&u={Uri.EscapeDataString(startMeetingRequest.UserName ?? string.Empty)}");
    sb.Append($"&v={startMeetingRequest.RemoteMeetingId}");
    sb.Append("&st=30");

    return new ParsedAppArgumentCollection(new string[] { string.Empty, sb.ToString() });
  }

  /// <summary>
  /// Same layout as FromStartMeetingRequest but adds r and p and leaves out st; password and user
  /// name are escaped, and null becomes empty.
  /// </summary>
  public static ParsedAppArgumentCollection FromJoinMeetingRequest(JoinMeetingRequest joinMeetingRequest)
  {
    var sb = new StringBuilder(11);
    sb.Append("com.tortenex.vaultcrm://");
    sb.Append($"?r={joinMeetingRequest.TortenexMeetingId}");
    sb.Append($"&m={joinMeetingRequest.MeetingId}");
    sb.Append($"&p={Uri.EscapeDataString(joinMeetingRequest.Password ?? string.Empty)}");
    sb.Append($"&c={joinMeetingRequest.ObjectId}");
    sb.Append($"&uid={joinMeetingRequest.UserId}");
    sb.Append($"&u={Uri.EscapeDataString(joinMeetingRequest.UserName ?? string.Empty)}");
    sb.Append($"&v={joinMeetingRequest.RemoteMeetingId}");

    return new ParsedAppArgumentCollection(new string[] { string.Empty, sb.ToString() });
  }

  #endregion
}

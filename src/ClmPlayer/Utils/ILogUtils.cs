/*
 * Wraps an NLog Logger with info, error and exception-writing shortcuts.
 */
using NLog;
using System;

namespace ClmPlayer.Utils;

public interface ILogUtils
{
    public Logger Logger { get; }

    public void Info(string msg);

    public void Error(string msg);

    public void WriteException(Exception ex);
}

/*
 * Abstract reactive base for chat entries. Each item starts with a fresh GUID string as its Id and
 * the UTC creation time as its stamp. Every setter goes through RaiseAndSetIfChangedTS.
 */
using ReactiveUI;
using System;
using MelneDor.Common.Applications.Infrastructure;

namespace Tortenex.CrmDesktop.ViewModels.Models.AI;

public abstract class AiChatItem : ReactiveObject
{
	private string _id = Guid.NewGuid().ToString();
	private string _text;
	private DateTimeOffset _timestamp = DateTimeOffset.UtcNow;

	public string Id
	{
		get { return _id; }
		set { this.RaiseAndSetIfChangedTS(ref _id, value); }
	}
	public string Text
	{
		get { return _text; }
		set { this.RaiseAndSetIfChangedTS(ref _text, value); }
	}
	public DateTimeOffset DateTimeStamp
	{
		get { return _timestamp; }
		set { this.RaiseAndSetIfChangedTS(ref _timestamp, value); }
	}
}

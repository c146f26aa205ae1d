/*
 * Exposes agent rules as an observable collection, a media AI flag, and a method that loads rules.
 */
using System.Collections.ObjectModel;
using SeltaVo.Model;

namespace Tortenex.CrmDesktop.Services.Interfaces;

public interface IMediaAgentService
{
    ObservableCollection<MAgentRule> AgentRules { get; }
    bool IsMediaAiEnabled { get; }
    void LoadAgentRules();
}

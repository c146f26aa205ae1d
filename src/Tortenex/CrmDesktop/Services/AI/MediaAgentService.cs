/*
 * Decides whether the media AI agent is turned on and, when it is, fills an observable list with
 * up to 20 active agent rules of the media action type. IsMediaAiEnabled reads a JSON option, and
 * LoadAgentRules uses it as its first gate before asking the metadata provider and the local query
 * layer for rules. The rules are then sorted for display.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Newtonsoft.Json;
using MelneDor.Common.Applications.Services.Utils;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.AI;

public class MediaAgentService : IMediaAgentService
{
    /// <summary>
    /// Bound list that LoadAgentRules rebuilds; it is cleared first, so every early return leaves
    /// it empty.
    /// </summary>
    public ObservableCollection<MAgentRule> AgentRules { get; } = [];

    private readonly IMetadataProvider _metadataProvider;
    private readonly ITortenexOptionsManager _tortenexOptionsManager;
    private readonly ILocalizationService _localizationService;
    private readonly ILogWrapper _logger;

    public MediaAgentService(
        IMetadataProvider metadataProvider,
        ITortenexOptionsManager tortenexOptionsManager,
        ILocalizationService localizationService,
        ILogWrapper logger)
    {
        _metadataProvider = metadataProvider;
        _tortenexOptionsManager = tortenexOptionsManager;
        _localizationService = localizationService;
        _logger = logger;
    }

    public bool IsMediaAiEnabled
    {
        get
        {
            // A missing option, bad JSON, chat turned off or an absent media agent entry all yield
            // false; the option is reread and reparsed on every get.
            string? aiAgentMetaJson = _tortenexOptionsManager.GetVodOption(TortenexOptions.AIAGENTMETA);
            if (StringExtensions.IsNothing(aiAgentMetaJson))
            {
                return false;
            }

            try
            {
                var metadata = JsonConvert.DeserializeObject<AIAgentMetadata>(aiAgentMetaJson);
                if (metadata is null)
                {
                    return false;
                }

                if (!metadata.ChatEnabled)
                {
                    return false;
                }

                var agent = metadata.Agents?.FirstOrDefault(x => x.ApiName == "media_agent__v");
                if (agent is null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }

    public void LoadAgentRules()
    {
        AgentRules.Clear();

        if (!IsMediaAiEnabled)
        {
            return;
        }

        var agentRuleDescribe = _metadataProvider.GetDescribeObjectResult("agent_rule__v");
        if (agentRuleDescribe is null)
        {
            return;
        }

        try
        {
            var clmMediaActionMediaId = _metadataProvider.GetObjectTypeIdByApi("media_agent_action__v", "agent_rule__v");
            if (StringExtensions.IsNothing(clmMediaActionMediaId))
            {
                return;
            }

            // Single quotes in the type id are doubled so the id stays one quoted literal in the
            // filter.
            var objects = DataServiceUtils.GetObjectsByQuery(
                "agent_rule__v",
                $"object_type__v = '{clmMediaActionMediaId.Replace("'", "''")}' AND status__v = 'active__v'");

            if (objects is null)
            {
                return;
            }

            // NumericOrdering compares digit runs by value, so order values "2" and "10" sort as 2
            // then 10, not as text; case is ignored, and ties fall back to the label.
            var stringComparer = StringComparer.Create(_localizationService.GetCurrentCultureInfo(), CompareOptions.NumericOrdering | CompareOptions.IgnoreCase);
            // OfType drops query results that are not MAgentRule; only the first 20 after sorting
            // are kept.
            var sortedRules = objects.OfType<MAgentRule>()
                .OrderBy(r => r.order__v, stringComparer)
                .ThenBy(r => r.RuleLabel, stringComparer)
                .Take(20);

            foreach (var rule in sortedRules)
            {
                AgentRules.Add(rule);
            }
        }
        catch (Exception ex)
        {
            // Errors from metadata, the query or sorting are logged, not thrown, leaving the list
            // as far as it got.
            _logger.Error(ex);
        }
    }
}

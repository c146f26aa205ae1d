/*
 * JSON shapes for AI agent metadata, read with Newtonsoft.Json. The payload has a chat flag and an
 * array of agents, and each agent has a class and an array of actions. Each property binds to the
 * key named in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace SeltaVo.Sync
{
    public class AIAgentMetadata
    {
        [JsonProperty("chatEnabled")]
        public bool ChatEnabled { get; set; }

        [JsonProperty("agents")]
        public Agent[] Agents { get; set; }
    }

    public class Agent
    {
        [JsonProperty("name")] 
        public string Name { get; set; }

        [JsonProperty("apiName")] 
        public string ApiName { get; set; }

        [JsonProperty("description")] 
        public string Description { get; set; }

        [JsonProperty("class")] 
        public AiClass AiClass { get; set; }

        [JsonProperty("actions")] 
        public AiAction[] Actions { get; set; }
    }

    public class AiClass
    {
        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("apiName")] public string ApiName { get; set; }
    }

    public class AiAction
    {
        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("apiName")] public string ApiName { get; set; }

        /// <summary>
        /// This is nullable, so an action whose JSON omits the key or sets it to null stays
        /// distinct from one set to false.
        /// </summary>
        [JsonProperty("isChatSupported")] public bool? IsChatSupported { get; set; }
    }
}

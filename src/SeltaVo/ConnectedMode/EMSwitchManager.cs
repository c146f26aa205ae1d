using SeltaVo.Metadata;

namespace SeltaVo.ConnectedMode
{
    /// <summary>
    /// This class is used to gate all EM features behind toggles.
    /// Toggles are implemented in EM-agnostic code by accessing this class, which can be configured to use a given EMSwitchHandler.
    /// This allows us to gradually add cross-application features (i.e. changes which affect both EM and non-EM) and still be able to toggle them off for our non-EM devices when we release.
    /// This class basically serves as a 'feature flag' which allows us to instantly disable features should we encounter issues, using a remote config.
    /// </summary>
    public class EMSwitchManager : IEMSwitchHandler
    {
        /// <summary>
        /// Lazily created without locking, so concurrent first access can build two instances.
        /// </summary>
        static EMSwitchManager _instance;

        /// <summary>
        /// Calls are forwarded to this agent, which tests may replace and reset.
        /// </summary>
        IEMSwitchHandler _agent = new ProductionEMSwitchAgent();

        private EMSwitchManager() { }

        /// <summary>
        /// Gets a singleton instance of this class to be used project-wide.
        /// </summary>
        public static EMSwitchManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EMSwitchManager();
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// Method to be used ONLY by our unit tests for mocking behaviors.
        /// Never use this in non-test code.
        /// </summary>
        public void SetAgent_OnlyUsedByUnitTests(IEMSwitchHandler agent)
        {
            _agent = agent;
        }

        /// <summary>
        /// Method to be used ONLY by our unit tests for mocking behaviors.
        /// Never use this in non-test code.
        /// </summary>
        public void ResetAgent_OnlyUsedByUnitTests()
        {
            _agent = new ProductionEMSwitchAgent();
        }

        public bool DisplayLocalTimeIsEnabled()
        {
            return _agent.DisplayLocalTimeIsEnabled();
        }

        public bool IsEMAttendeeBehavior()
        {
            return _agent.IsEMAttendeeBehavior();
        }

        public bool IsEventChildAccountEnabled()
        {
            return _agent.IsEventChildAccountEnabled();
        }

        public bool IsAccountParentDisplayEnabled()
        {
            return _agent.IsAccountParentDisplayEnabled();
        }
    }

    /// <summary>
    /// Agent used outside tests; it forwards each check to the static EMSwitches methods.
    /// </summary>
    public class ProductionEMSwitchAgent : IEMSwitchHandler
    {
        public bool DisplayLocalTimeIsEnabled()
        {
            return EMSwitches.DisplayLocalTimeIsEnabled();
        }

        public bool IsAccountParentDisplayEnabled()
        {
            return EMSwitches.IsAccountParentDisplayEnabled();
        }

        public bool IsEMAttendeeBehavior()
        {
            return EMSwitches.IsEMAttendeeBehavior();
        }

        public bool IsEventChildAccountEnabled()
        {
            return EMSwitches.IsEventChildAccountEnabled();
        }
    }
}

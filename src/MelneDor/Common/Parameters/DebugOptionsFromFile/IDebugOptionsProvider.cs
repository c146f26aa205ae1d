namespace MelneDor.Common.Parameters.DebugOptionsFromFile
{
    // Provide method to get value of some *Debug Option Name* from repo -> json file in appData dir
    // Repo used for read/write json file
    // Init with default values mapping from FF Provider

    public interface IDebugOptionsProvider
    {
        /// <summary>
        /// Returns the value stored in the file, or the default when none is stored.
        /// </summary>
        string GetDebugOptionValue(OptionName optionName);

        void SetDebugOption(OptionName optionName, string value);

        bool IsTestingModeEnabled { get; }
        string DefaultAuthorizationDomain { get; }
    }
}

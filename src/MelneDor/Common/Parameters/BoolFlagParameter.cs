using System;
using CommonServiceLocator;
using MelneDor.Common.Parameters.FeatureFlagsFromFile;

namespace MelneDor.Common.Parameters
{
    /// <summary>
    /// Where a named parameter is read from. Client parameters live on this machine, in the
    /// feature flag file (FeatureFlags.txt) that IFeatureFlagRepo reads.
    /// </summary>
    public enum ParameterType
    {
        Client
    }

    /// <summary>
    /// A named on/off parameter, read once when it is created. A name that the file does not set
    /// (or that is no FeatureFlagName) keeps the given default.
    /// </summary>
    public class BoolFlagParameter
    {
        public BoolFlagParameter(string name, ParameterType type, bool defaultValue)
        {
            Name = name;
            Type = type;
            Value = defaultValue;

            if (type == ParameterType.Client
                && Enum.TryParse(name, true, out FeatureFlagName flag)
                && ServiceLocator.IsLocationProviderSet
                && ServiceLocator.Current.GetInstance<IFeatureFlagRepo>().GetFeatureFlags().TryGetValue(flag, out bool value))
            {
                Value = value;
            }
        }

        public string Name { get; }

        public ParameterType Type { get; }

        public bool Value { get; }
    }
}

/*
 * Reads System.Version values from JSON, first with Newtonsoft's VersionConverter and, if that
 * throws or yields null, by reading an object with Major, Minor, Build and Revision members.
 * Writing always goes through the standard converter. Failures in either read step are logged
 * instead of thrown, so an unreadable value comes back as null.
 */
namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	using System;

	using CommonServiceLocator;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using MelneDor.Common.Wrappers;

	/// <summary>
	/// Workaround for the bug caused when Squirrel Nightly Builds mutate the Version numbers and make it unfriendly to the normal Version.Parse operation.
	/// </summary>
	public class CustomVersionConverter : JsonConverter<Version>
	{
		private readonly VersionConverter _VersionConverter = new VersionConverter();
		private readonly ILogWrapper _Logger = ServiceLocator.Current.GetInstance<ILogWrapper>();

		public override Version ReadJson(JsonReader reader, Type objectType, Version existingValue, bool hasExistingValue,
			JsonSerializer serializer)
		{
			Version result = null;
			try
			{
				result = _VersionConverter.ReadJson(reader, objectType, existingValue, serializer) as Version;
			}
			catch (Exception ex)
			{
				_Logger.Error($"Unable to use the default VersionConverter. {ex.Message}");
			}

			if (result == null)
			{
				try
				{
					//To handle the Squirrel Nightly Version issue.
					var ver = serializer.Deserialize<VersionSimple>(reader);
					if (ver != null)
					{
						// A missing or non-numeric part makes int.Parse throw, which the catch
						// below logs, leaving null.
						int major = int.Parse(ver.Major), minor = int.Parse(ver.Minor), build = int.Parse(ver.Build), revision = int.Parse(ver.Revision);
						// -1 marks an absent part, e.g. Major 1, Minor 2, Build 3, Revision -1
						// gives 1.2.3, and Build -1 gives 1.2.
						result = build < 0 ? new Version(major, minor)
							: revision < 0 ? new Version(major, minor, build)
							: new Version(major, minor, build, revision);
					}
				}
				catch (Exception ex)
				{
					_Logger.Error($"Unable to parse simple version. {ex.Message}");
				}
			}

			return result;
		}

		public override void WriteJson(JsonWriter writer, Version value, JsonSerializer serializer)
		{
			_VersionConverter.WriteJson(writer, value, serializer);
		}

		/// <summary>
		/// String properties accept both quoted and bare numbers, which int.Parse then converts.
		/// </summary>
		private class VersionSimple
		{
			public string Major { get; set; }
			public string Minor { get; set; }
			public string Build { get; set; }
			public string Revision { get; set; }
		}
	}
}

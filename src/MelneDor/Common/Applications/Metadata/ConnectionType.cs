/*
 * Three kinds of connection target: custom, sandbox or production.
 */
namespace MelneDor.Common.Applications.Metadata;

public enum ConnectionType
{
    Custom,
    Sandbox,
    Production
}

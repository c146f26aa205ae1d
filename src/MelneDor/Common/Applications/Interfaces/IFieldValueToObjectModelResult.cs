/*
 * Result of a field-value translation: the value and its status.
 */
namespace MelneDor.Common.Applications.Interfaces;

public interface IFieldValueToObjectModelResult
{
    string FieldValue { get; }
    FieldValueToObjectModelStatus Status { get; }
}

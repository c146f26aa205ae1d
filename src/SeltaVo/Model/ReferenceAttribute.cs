using System;

namespace SeltaVo.Model
{
    /// <summary>
    /// How a reference column points at its target record.
    /// </summary>
    public enum ReferenceType
    {
        Soft,
        Master
    }

    /// <summary>
    /// Marks a column that holds the id of a record of another object: <see cref="ReferenceId"/> is
    /// the relationship name, <see cref="TargetObjectName"/> the object it points at.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReferenceAttribute : Attribute
    {
        public string ReferenceId { get; set; }

        public string TargetObjectName { get; set; }

        public ReferenceType RefType { get; set; }
    }
}

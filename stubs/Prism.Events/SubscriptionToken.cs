// Stand-in for Prism.Events (package Prism.Core / Prism.Events, not served): SubscriptionToken.
namespace Prism.Events
{
    /// <summary>Names one subscription; EventBase.Unsubscribe(token) removes it.</summary>
    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>
    {
        private readonly Guid _token = Guid.NewGuid();

        public bool Equals(SubscriptionToken other) => other != null && _token == other._token;

        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

        public override int GetHashCode() => _token.GetHashCode();
    }
}

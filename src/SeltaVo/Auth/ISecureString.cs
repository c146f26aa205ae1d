/*
 * Contract for a password-style value that can be read, compared, cloned, measured and cleared.
 */
namespace SeltaVo.Auth
{
    public interface ISecureString
    {
        string GetContent();
        bool IsEmptyContent { get; }
        bool IsSameContent(ISecureString compared);
        ISecureString Clone();
        int GetLength();
        void Cleanup();
    }
}

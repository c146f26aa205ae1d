namespace SeltaVo.Auth
{
    public interface ICreateISecureString
    {
        /// <summary>
        /// Convert a string into a secure string. The source might not be destroyed.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="destroy"></param>
        /// <returns></returns>
        /// 
        ISecureString ToCreate(string input, bool destroy = true);
    }
}

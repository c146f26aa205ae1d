using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SeltaVo.Auth
{
    /// <summary>
    /// SecureString wrapper for Tortenex to handle all nitro version.
    /// utilize System.Security.SecureString to store password in secured manner. 
    /// This class is meant to raplace plain string as parameter input used in authentication, prevent password exposure.
    /// use CreateTortenexSecureString and construct a TortenexSecureString via "ToCreate" method before use.
    /// </summary>
    public class TortenexSecureString : ISecureString
    {
        /// <summary>
        /// Null means no content. The default constructor and Cleanup leave it that way.
        /// </summary>
        private SecureString? _secured;
        public TortenexSecureString()
        {
            _secured = null;
        }

        /// <summary>
        /// Keeps the given SecureString without copying it. Cleanup disposes that same object, so a
        /// caller must not keep using it afterwards.
        /// </summary>
        public TortenexSecureString(SecureString secureStr)
        {
            _secured = secureStr;
        }

        // Attempt to retrieve the content from the secured string.
        public string? GetContent()
        {
            if (_secured == null)
                return null;
            
            IntPtr ptr = IntPtr.Zero;

            try
            {
                // The decrypted text exists briefly in unmanaged memory and then as the managed
                // string handed to the caller, who has to destroy it.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(_secured);
                return Marshal.PtrToStringUni(ptr);
            }
            catch (Exception e) 
            { 
                var err = e.Message;
            }
            finally
            {
                // Runs after the return value is read, so the unmanaged buffer is zeroed and freed
                // on every path. The returned managed string is not.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
            return null;
        }

        public bool IsEmptyContent
        {
            get
            {
                // Empty or missing content leaves nothing to destroy. A non-empty copy is
                // destroyed before answering.
                var raw = GetContent();
                if (String.IsNullOrEmpty(raw))
                    return true;

                StringExtensions.DestroyStringData(raw);
                return false;
            }
        }

        /// <summary>
        /// equivalent of deepcopy
        /// </summary>
        /// <returns></returns>
        public ISecureString Clone()
        {
            if (_secured == null)
                return new TortenexSecureString();

            // A new SecureString is built from a plaintext copy, which the conversion destroys by
            // default. The result is null if that conversion throws.
            var rawContent = GetContent();
            if(rawContent != null)
                return rawContent.ConvertToTortenexSecureString();
            return new TortenexSecureString();
        }

        /// <summary>
        /// Password character count of the SecureString
        /// </summary>
        /// <returns></returns>
        public int GetLength()
        {
            var rawContent = GetContent();
            if (String.IsNullOrEmpty(rawContent))
                return 0;

            // The length is read before the copy is destroyed.
            var count = rawContent.Length;   
            // assume this raw is not copied and fully cleanup
            StringExtensions.DestroyStringData(rawContent);
            return count;
        }

        /// <summary>
        /// clean up SecureString content and dispose itself 
        /// </summary>
        public void Cleanup()
        {
            // Afterwards the instance reads as empty: GetContent returns null, IsEmptyContent is
            // true and GetLength is 0.
            _secured?.Dispose();
            _secured = null;
        }

        /// <summary>
        /// Returns false when 'compared' is null or either content is missing;
        /// otherwise compares both contents and destroys the raw copies afterwards.
        /// </summary>
        /// <param name="compared"></param>
        /// <returns></returns>
        public bool IsSameContent(ISecureString compared)
        {
            if (compared == null)
                return false;   // keep same as never set password/property empty

            string? word = null, comp = null;
            try
            {
                word = GetContent();
                comp = compared.GetContent();
                return word == comp && word != null;
            }
            catch (Exception) 
            { 
                return false;
            }
            finally
            {
                if(word != null) StringExtensions.DestroyStringData(word);
                if(comp != null) StringExtensions.DestroyStringData(comp);
            }
        }
    }

    // convienent class for nitro to have a shortcut to create SecureString
    public class CreateTortenexSecureString : ICreateISecureString
    {
        /// <summary>
        /// Null input yields an empty instance rather than null. With destroy left true, the input
        /// string is destroyed after copying.
        /// </summary>
        public ISecureString ToCreate(string input, bool destroy = true)
        {
            if(input != null)
                return input.ConvertToTortenexSecureString(destroy);
            return new TortenexSecureString();
        }
    }

    // convienent function to convert string to SecureString
    public static partial class StringExtensions
    {
        /// <summary>
        /// Returns null on any exception, such as null input or more than 65,536 characters, which
        /// SecureString rejects. A failure before copying completes leaves the source string
        /// untouched.
        /// </summary>
        public static ISecureString? ConvertToTortenexSecureString(this string str, bool destroy = true)
        {
            try
            {
                SecureString secureText = new SecureString();
                foreach (char c in str)
                {
                    secureText.AppendChar(c);
                }
                // Read-only from here on, so the content cannot be extended later. The source is
                // destroyed only after this point.
                secureText.MakeReadOnly();
                if (destroy)
                {   // if secured is true, caller expects destroy as well. optional argument.
                    StringExtensions.DestroyStringData(str);
                }
                return new TortenexSecureString(secureText);
            }
            catch (Exception) {}
            return null;
        }
    }
}

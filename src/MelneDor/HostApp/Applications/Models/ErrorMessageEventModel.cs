/*
 * Payload telling subscribers to show or hide an error message, created only through its two
 * factory methods.
 */
namespace MelneDor.HostApp.Applications.Models
{
    public class ErrorMessageEventModel
    {
        /// <summary>
        /// Private setters keep instances unchanged once a factory returns them.
        /// </summary>
        public bool IsVisible { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Message stays null on hide.
        /// </summary>
        public static ErrorMessageEventModel CreateHide()
        {
            return new ErrorMessageEventModel {IsVisible = false};
        }

        public static ErrorMessageEventModel CreateShow(string message)
        {
            return new ErrorMessageEventModel {IsVisible = true, Message = message};
        }
    }
}

/*
 * Payload telling subscribers to show or hide a spinner, created only through its factory methods.
 */
namespace MelneDor.HostApp.Applications.Models
{
    public class SpinnerEventModel
    {
        /// <summary>
        /// Private setters keep instances unchanged once a factory returns them.
        /// </summary>
        public bool IsVisible { get; private set; }
        public string Message { get; private set; }

        public static SpinnerEventModel CreateHide()
        {
            return new SpinnerEventModel {IsVisible = false};
        }

        /// <summary>
        /// Uses an empty message rather than null, while CreateHide leaves Message null.
        /// </summary>
        public static SpinnerEventModel CreateShow()
        {
            return CreateShow(string.Empty);
        }

        public static SpinnerEventModel CreateShow(string message)
        {
            return new SpinnerEventModel {IsVisible = true, Message = message};
        }
    }
}

/*
 * A single callback that receives an untyped parameter object.
 */
namespace SeltaVo.View
{
    public interface INotifyBuildTortenexPageFinished
    {
        void TortenexBuildPageFinishedNotified(object parameter);
    }
}

/*
 * Holds a delegate type for callbacks that receive a new DataViewMode.
 */
namespace Tortenex.CrmDesktop.ViewModels.Features
{
    public static class Legacy
    {
        public delegate void UpdateDataViewModeDelegate(DataViewMode dataViewMode);
    }
}

/*
 * Moves a selection by index. MoveUp, MoveDown and SetSelectedIndex report success as a bool, and
 * CanMoveUp and CanMoveDown can be queried beforehand.
 */
using SeltaVo.ViewModel;

namespace SeltaVo.View
{
    public interface IMassDataEntry
    {
        VMBase GetSelectedItem();
        bool MoveUp();
        bool MoveDown();
        bool CanMoveUp();
        bool CanMoveDown();
        bool SetSelectedIndex(int index);
        int GetSelectedIndex();
    }
}

/*
 * Three-level state for an order management date: Normal, Warning or Error.
 */
namespace SeltaVo.View.OrderManagement;

public enum DateState
{
    Normal, Warning, Error
}

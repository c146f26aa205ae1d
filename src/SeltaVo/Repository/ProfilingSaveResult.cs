/*
 * Immutable count of cell errors and changed cells.
 */
namespace SeltaVo.Repository
{
    public readonly record struct ProfilingSaveResult(int CellErrors, int CellsChanged) 
    { 
        /// <summary>
        /// Adds both counts field by field, so (1,2) + (0,3) yields (1,5).
        /// </summary>
        public static ProfilingSaveResult operator +(ProfilingSaveResult a, ProfilingSaveResult b) => new(a.CellErrors + b.CellErrors, a.CellsChanged + b.CellsChanged);
    }
}

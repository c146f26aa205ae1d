/*
 * A value type that stores a size as a length along an orientation (Direct) and a length across it
 * (Indirect). Width and Height map onto those two fields according to the orientation, which has
 * no setter and so stays fixed after construction. For Horizontal, Width is Direct and Height is
 * Indirect; for Vertical, the roles swap.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Suggestions
{
    /// <summary>
    /// Size expressed as direct and indirect lengths along an orientation.
    /// </summary>
    internal struct OrientedSize
    {
        private Orientation _orientation;
        private double _direct;
        private double _indirect;

        public Orientation Orientation
        {
            get { return _orientation; }
        }

        public double Direct
        {
            get { return _direct; }
            set { _direct = value; }
        }

        public double Indirect
        {
            get { return _indirect; }
            set { _indirect = value; }
        }

        /// <summary>
        /// Reads and writes go to the same field for a given orientation. For example, with
        /// Vertical, setting Width to 30 stores 30 in Indirect.
        /// </summary>
        public double Width
        {
            get
            {
                return Orientation == Orientation.Horizontal ? Direct : Indirect;
            }
            set
            {
                if (Orientation == Orientation.Horizontal)
                {
                    Direct = value;
                }
                else
                {
                    Indirect = value;
                }
            }
        }

        public double Height
        {
            get
            {
                return Orientation == Orientation.Horizontal ? Indirect : Direct;
            }
            set
            {
                if (Orientation == Orientation.Horizontal)
                {
                    Indirect = value;
                }
                else
                {
                    Direct = value;
                }
            }
        }

        public OrientedSize(Orientation orientation)
            : this(orientation, 0.0, 0.0)
        {
        }

        /// <summary>
        /// Both fields are zeroed before the setters run, because a struct constructor must assign
        /// its fields before calling instance members. Width and Height then route through the
        /// orientation. For example, (Horizontal, 100, 20) gives Direct 100 and Indirect 20, while
        /// (Vertical, 100, 20) gives Direct 20 and Indirect 100.
        /// </summary>
        public OrientedSize(Orientation orientation, double width, double height)
        {
            _orientation = orientation;
            _direct = 0.0;
            _indirect = 0.0;
            Width = width;
            Height = height;
        }
    }
}

using System.Drawing;

namespace Helpers
{
    internal static class GeometryHelper
    {
        /// <summary>
        /// The bottom-left corner.
        /// </summary>
        public static Point BottomLeft(Rectangle bounds)
        {
            return new Point(bounds.Left, bounds.Bottom);
        }

        /// <summary>
        /// The bottom-right corner.
        /// </summary>
        public static Point BottomRight(Rectangle bounds)
        {
            return new Point(bounds.Right, bounds.Bottom);
        }

        /// <summary>
        /// Where the next block on the same line starts: the top-right corner.
        /// </summary>
        public static Point TopRight(Rectangle bounds)
        {
            return new Point(bounds.Right, bounds.Top);
        }
    }
}

using System.Drawing;

namespace JalbeVex.FormulaSpy.Models
{
    /// <summary>
    /// A range the user picked in a formula viewer, with the colour it is shown in.
    /// </summary>
    public sealed class RangeData
    {
        public RangeData(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        /// <summary>
        /// The address as the formula writes it, with its sheet where it names one.
        /// </summary>
        public string AddressFull { get; set; }
    }
}

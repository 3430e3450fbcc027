/*
 * Nests an enum of nine options whose underlying values run from 0 for Option0 to 8 for Option8.
 */
namespace Operations {
    internal sealed class Operations2 {
        public enum OperationKind {
            Option0,
            Option1,
            Option2,
            Option3,
            Option4,
            Option5,
            Option6,
            Option7,
            Option8
        }
    }
}

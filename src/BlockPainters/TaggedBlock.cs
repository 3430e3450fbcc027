/*
 * A base block that adds a public Tag string set at construction; it owns no brushes, so both
 * disposal hooks are empty, and it does not override Draw.
 */
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using FormulaParser = JalbeVex.Common.Parsers.FormulaParser;

namespace BlockPainters
{
    internal sealed class TaggedBlock : BaseBlock
    {
        public string Tag;
        public TaggedBlock(string text, string tag, FormulaParser.Token token) : base(text, token)
        {
            Tag = tag;
        }
        public override void DisposeManagedResources()
        {
        }
        public override void DisposeNativeResources()
        {
        }
    }
}

/*
 * Owns the root of a block tree and connects it to drawing and mouse input. Assigning the root
 * pushes this manager and depth 0 down the tree. DrawRootBlock stores the render mode that Draw
 * overrides read, then draws the root. HitTestBlocks later uses the bounds those draws recorded to
 * find the deepest block under a point. Mouse and refresh requests from blocks are forwarded to
 * caller-supplied delegates, and the root block and palette are disposed with the manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace JalbeVex.Common.Models.BuildingBlockText
{
    public sealed class BlockManager : DisposableEx
    {
        private RolledBlock _BaseBlock;
        public BlockMouseHandler Function_OnLeftClickedMethod, Function_OnMouseRightMouseButtonDownMethod;
        public RefreshHandler Table_OnClickedMethod;
        /// <summary>
        /// This mode is used until DrawRootBlock sets one.
        /// </summary>
        public BlockManager.RenderMode FormulaBlockGenerationMode = BlockManager.RenderMode.Mode1;
        private readonly JalbeVex.Common.Services.Enums.ExcelVersions excelVersions;
        private readonly BlockSettings blockSettings;
        public Colors.ColorPalette Palette;
        private readonly bool compactMode;

        public BlockSettings BlockSettings { get { return blockSettings; } }

        /// <summary>
        /// The isPrimaryFormula argument is kept as the compact-mode flag that GetCompactMode
        /// returns.
        /// </summary>
        public BlockManager(bool isPrimaryFormula, JalbeVex.Common.Services.Enums.ExcelVersions excelVersions, BlockSettings blockSettings)
        {
            this.compactMode = isPrimaryFormula;
            this.excelVersions = excelVersions;
            this.blockSettings = blockSettings;
            this.Palette = new Colors.ColorPalette(excelVersions);
        }

        public override void DisposeManagedResources()
        {
            // The root may be null and is checked first; the palette is always created in the
            // constructor, so it is disposed without a check.
            if (this._BaseBlock != null) this._BaseBlock.Dispose();
            this.Palette.Dispose();
        }

        public override void DisposeNativeResources()
        {
        }

        public bool GetCompactMode()
        {
            return this.compactMode;
        }

        public void Refresh()
        {
            if (this.Table_OnClickedMethod != null)
                Table_OnClickedMethod();
        }

        public void RaiseMouse(BaseBlock sender, MouseButtons mouseButtons, bool altPressed)
        {
            // Forwards the sender, button and Alt state to Function_OnLeftClickedMethod whatever
            // the button is; with no delegate set, the call does nothing.
            if (this.Function_OnLeftClickedMethod != null)
                Function_OnLeftClickedMethod(sender, mouseButtons, altPressed);
        }

        public RolledBlock BaseBlock
        {
            get
            {
                return this._BaseBlock;
            }
            set
            {
                // Setting a root attaches this manager and resets depths so that the root sits at
                // level 0; a null root skips both steps.
                this._BaseBlock = value;
                if (this._BaseBlock != null)
                {
                    this._BaseBlock.SetManager(this);
                    this._BaseBlock.SetLevel(0);
                }
            }
        }

        public Rectangle DrawRootBlock(Graphics g, Point location, BlockManager.RenderMode mode)
        {
            // The mode is stored before drawing because Draw overrides read it through GetManager
            // to choose which bounds to set.
            FormulaBlockGenerationMode = mode;
            // Throws if no root block has been assigned.
            return this.BaseBlock.Draw(g, location);
        }

        public void HitTestBlocks(Point location, out BaseBlock BaseBlock, out BaseBlock clickedOrSelectedBlock, out bool isClick)
        {
            // Every output starts null or false, so each early return leaves all three outputs
            // defined.
            BaseBlock = null;
            clickedOrSelectedBlock = null;
            isClick = false;
            if (this.BaseBlock == null || this.BaseBlock.GetFlattenedBlocks() == null || this.BaseBlock.GetFlattenedBlocks().Count <= 0)
                return;
            // Matches are sorted by level, so the last one is the deepest. The flattened lists are
            // flattened again, so repeated blocks are dropped.
            List<BaseBlock> containedBlocks = this.BaseBlock.GetFlattenedBlocks().SelectMany(x => x.GetFlattenedBlocks()).Distinct().Where(x => x.GetBounds().Contains(location) || x.GetBoundsNested().Contains(location)).OrderBy(x => x.GetLevel()).ToList();

            int containedBlocksCount = containedBlocks.Count();

            if (containedBlocksCount == 0)
                return;

            // With a single match there is no container to report; isClick is true only when the
            // point lies in the nested bounds, not merely in the plain bounds.
            if (containedBlocksCount == 1)
            {
                clickedOrSelectedBlock = containedBlocks[0];
                isClick = clickedOrSelectedBlock.GetBoundsNested().Contains(location);
                return;
            }

            // With several matches, the deepest is taken as clicked. When it is not a RolledBlock,
            // the next shallower match is reported through the BaseBlock out value. Example: a
            // root at level 0 and a leaf at level 1 both containing the point give clicked = leaf
            // and BaseBlock = root.
            clickedOrSelectedBlock = containedBlocks[containedBlocksCount - 1];
            if (!(clickedOrSelectedBlock is RolledBlock))
                BaseBlock = containedBlocks[containedBlocksCount - 2];

            isClick = clickedOrSelectedBlock.GetBoundsNested().Contains(location);
        }

        public delegate void BlockMouseHandler(BaseBlock block, MouseButtons mouseButtons, bool altPressed);
        public delegate void RefreshHandler();

        public enum RenderMode : int
        {
            Mode0,
            Mode1,
            Mode2,
        }
    }
}

/*
 * Base for drawable formula blocks. Each block holds its text and parser token, two layout
 * rectangles written while drawing, and selection, hover and focus flags. SetManager and SetLevel
 * push the manager reference and a depth down through RolledBlock children when they are called,
 * so children added afterwards do not get them from here. Hit tests, mouse events and expand or
 * collapse calls read that state, and mouse events reach the manager only while the block is
 * interactive.
 */
using JalbeVex.Common.Parsers.FormulaParser;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace JalbeVex.Common.Models.BuildingBlockText
{
    [DebuggerDisplay("{TypeName}  {Text} Top: {BoundsNested.Y}, Left: {BoundsNested.X}, Height: {BoundsNested.Height}, IsError: {IsError}")]
    public class BaseBlock : DisposableEx
    {
        /// <summary>
        /// These colors are returned by GetErrorColor and GetOkColor for interactive blocks;
        /// non-interactive blocks get light gray instead.
        /// </summary>
        private Color highlightedBackColor = ColorTranslator.FromHtml("Red");
        private Color highlightedReferencedBorderColor = ColorTranslator.FromHtml("Green");
        private Color highlightedChildBackColor = ColorTranslator.FromHtml("Yellow");
        /// <summary>
        /// When false, IsSelected reports false, RaiseMouseEvent does nothing and both highlight
        /// colors turn light gray.
        /// </summary>
        public bool IsInteractive = true;
        /// <summary>
        /// Draw overrides fill one of these two rectangles, and which one they fill depends on the
        /// manager's render mode; both start empty.
        /// </summary>
        private Rectangle _Bounds;
        private Rectangle _BoundsNested;
        private bool _IsSelected;
        public string ExpandSymbol = "+";
        public string CollapseSymbol = "-";
        public bool IsHovered = false;
        public bool IsFocused = false;
        public string Text;
        private string _Name;
        private BaseBlock _Parent;
        private BlockManager _blockManager;
        private int _depth;
        private string _ToolTip;
        private bool _IsCustomColored;
        private string _Caption;
        public JalbeVex.Common.Parsers.FormulaParser.Token Token { get; }

        public BaseBlock(string text, JalbeVex.Common.Parsers.FormulaParser.Token token)
        {
            this.Text = text;
            this.Token = token;
        }

        public Rectangle GetBounds()
        {
            return _Bounds;
        }

        public void SetBounds(Rectangle value)
        {
            _Bounds = value;
        }

        public Rectangle GetBoundsNested()
        {
            return _BoundsNested;
        }

        public void SetBoundsNested(Rectangle value)
        {
            _BoundsNested = value;
        }

        public bool IsSelected()
        {
            // The stored flag survives while the block is non-interactive, so it shows again if
            // IsInteractive is set back to true.
            return this.IsInteractive && _IsSelected;
        }

        public void SetSelected(bool value)
        {
            _IsSelected = value;
        }

        public void SetTooltip(string value)
        {
            _ToolTip = value;
        }

        public Color GetErrorColor()
        {
            if (this.IsInteractive) return highlightedBackColor;
            return Color.LightGray;
        }

        public Color GetOkColor()
        {
            if (this.IsInteractive) return highlightedReferencedBorderColor;
            return Color.LightGray;
        }

        public string Title
        {
            set
            {
                _Name = value;
            }
        }

        public bool IsError { get; set; } = false;

        public bool IsCustomColored()
        {
            return _IsCustomColored;
        }

        public void SetCustomColored(bool value)
        {
            _IsCustomColored = value;
        }

        public string GetCaption()
        {
            return this._Caption;
        }

        public void SetCaption(string value)
        {
            this._Caption = value;
        }

        /// <summary>
        /// Only the interaction flags are cleared; error and custom-color flags stay as they were.
        /// </summary>
        public void ResetState()
        {
            this.SetSelected(false);
            IsHovered = false;
            IsFocused = false;
        }

        internal BlockManager GetManager()
        {
            return this._blockManager;
        }

        internal void SetManager(BlockManager value)
        {
            this._blockManager = value;

            // Only RolledBlock has nested blocks, so the recursion stops at leaf blocks.
            if (!(this is RolledBlock)) return;

            RolledBlock rb = (RolledBlock)this;
            foreach (BaseBlock b in rb.NestedBlocks)
                b.SetManager(this._blockManager);
        }

        internal int GetLevel()
        {
            return this._depth;
        }

        internal void SetLevel(int value)
        {
            this._depth = value;

            if (!(this is RolledBlock)) return;

            RolledBlock rb = (RolledBlock)this;
            // Each level down adds one: a root set to 0 gives its nested blocks 1 and theirs 2,
            // which is the order HitTestBlocks sorts matches by.
            foreach (BaseBlock b in rb.NestedBlocks)
                b.SetLevel(this._depth + 1);
        }

        public BaseBlock GetParentBlock()
        {
            return this._Parent;
        }

        public void SetParentBlock(BaseBlock value)
        {
            this._Parent = value;
        }

        public virtual Rectangle Draw(Graphics g, Point location)
        {
            // The base draws nothing and returns an empty rectangle at the location; it sets no
            // bounds, so hit tests against it use whatever bounds were stored before.
            return new Rectangle(location, new Size());
        }

        public virtual List<BaseBlock> GetFlattenedBlocks()
        {
            // A leaf flattens to just itself; SetAllExpanded and HitTestBlocks walk the tree
            // through this list.
            return new List<BaseBlock>() { this };
        }

        public void RaiseMouseEvent(MouseButtons mouseButtons, bool altPressed)
        {
            if (!IsInteractive) return;

            // GetManager returns null until SetManager has run, so the block must be attached to a
            // manager before it receives mouse input.
            GetManager().RaiseMouse(this, mouseButtons, altPressed);
        }

        public bool HitTest(Point location)
        {
            // A RolledBlock counts as hit inside either rectangle, with the nested one checked
            // first; any other block counts only inside its nested bounds.
            if (this is RolledBlock)
            {
                if (GetBoundsNested().Contains(location)) return true;
                else return GetBounds().Contains(location);
            }
            else
            {
                return GetBoundsNested().Contains(location);
            }
        }

        public void ExpandAll()
        {
            this.SetAllExpanded(true);
        }

        public void CollapseAll()
        {
            this.SetAllExpanded(false);
        }

        public void SetAllExpanded(bool expand)
        {
            // Only RolledBlock entries in the list change. The block itself is part of its own
            // list, so calling this on a lone leaf has no effect.
            List<BaseBlock> l = this.GetFlattenedBlocks();
            l.ForEach(x =>
            {
                if (x is RolledBlock)
                    ((RolledBlock)x).IsExpanded = expand;
            });
        }
    }
}

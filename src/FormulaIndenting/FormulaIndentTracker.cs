/*
 * Tracks how deep each line of a formula token is indented. The indent levels sit on a stack whose
 * top is the current level. PushIndent adds a level one deeper than the top and PopIndent goes
 * back one, so pushes and pops must pair up. GetIndentString turns the top level into spaces,
 * using the indent size from ServiceRegistry's data access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeVex.Common;
using FormulaParser = JalbeVex.Common.Parsers.FormulaParser;
using HostSupport;

namespace FormulaIndenting
{
    public class FormulaIndentTracker : DisposableEx
    {
        protected int IndentLevel;
        protected List<string> OutputLines;
        protected Stack<int> IndentStack = new Stack<int>();
        protected FormulaParser.Token Token;

        public FormulaIndentTracker(FormulaParser.Token token)
        {
            this.Token = token;
        }

        public override void DisposeManagedResources()
        {
        }

        public override void DisposeNativeResources()
        {
        }

        protected void PushIndent()
        {
            // ElementAt(0) reads the top of the stack and throws if the stack is empty, so a base
            // level must already be pushed.
            int level = this.IndentStack.ElementAt(0) + 1;
            this.IndentStack.Push(level);
        }

        protected void PopIndent()
        {
            this.IndentStack.Pop();
        }

        protected string GetIndentString()
        {
            int formulaBarIndentSize = ServiceRegistry.GetDataAccess().FormulaBarIndentSize;
            if (this.IndentStack.Count == 0) throw new Exception("Indent is invalid due to formula parsing.");

            // For example, level 2 with an indent size of 4 gives eight spaces.
            return new string(' ', this.IndentStack.Peek() * formulaBarIndentSize);
        }
    }
}

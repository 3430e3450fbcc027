// Stand-in for Excel-DNA (ExcelDna.Integration): a COM add-in that Excel tells of its
// shutdown.
using System;

namespace ExcelDna.Integration
{
    public class ExcelComAddIn
    {
        public virtual void OnBeginShutdown(ref Array custom)
        {
        }
    }
}

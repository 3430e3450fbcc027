/*
 * Groups the delegate signatures for event callbacks: a flag, a DPI for a name, edit-mode changes,
 * no arguments, an address with its sheet, and a string.
 */
namespace JalbeVex.Common.Services.Events {
    public sealed class ExcelInfoServiceEvents {
        public delegate void BoolEvent(bool value);

        public delegate void DpiEvent(string name, float dpi);

        public delegate void EditModeChanged(bool isEditing);

        public delegate void EmptyEvent();

        public delegate void RefSelectEvent(string address, object sheet);

        public delegate void StringEvent(string value);
    }
}

/*
 * Keeps the add-in's list of macro shortcut commands, binds each command's keystrokes through the
 * host application's OnKey, and saves each macro's key list as a comma-joined setting.
 * UpdateShortcut finds or creates a ShortcutCommand, whose SetShortcutKeys writes the setting,
 * then adds a numeric-keypad variant for keys ending in a digit, binds every key to the macro and
 * raises ShortcutChanged. ClearShortcut and ReleaseKeys unbind keys by passing Type.Missing as the
 * procedure. KeyMapping converts between the add-in's key text and SendKeys-style notation and
 * names Windows Forms keys. Disposal disposes every command and drops the list.
 */
using HostSupport;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace JalbeVex.CommonForExcelAddins.Utilities
{
	public sealed class ShortcutUtility : JalbeVex.Common.DisposableEx
    {
        public static class KeyMapping
        {
            /// <summary>
            /// Built lazily on the first KeyNameMap call and then reused for the process lifetime.
            /// </summary>
            private static Dictionary<Keys, string> keyNameMap;

            /// <summary>
            /// Whitespace or null input is returned unchanged. Braces are stripped before any token
            /// is inserted, and "+" becomes {SHIFT} before "107" becomes {+}, so inserted tokens
            /// are not rewritten. Example: "^{107}" becomes "^107", then "{CTRL}107", then
            /// "{CTRL}{+}".
            /// </summary>
            public static string EscapeForSendKeys(string keys)
            {
                if (string.IsNullOrWhiteSpace(keys))
                {
                    return keys;
                }
                return keys.Replace("{", "").Replace("}", "").Replace("^", "{CTRL}").Replace("+", "{SHIFT}").Replace("%", "{ALT}").Replace("107", "{+}").Replace("[", "{[}").Replace("]", "{]}");
            }

            /// <summary>
            /// Turns the modifier tokens back into ^, + and %, and {+} into {107}; for example
            /// "{CTRL}{+}" gives "^{107}". Bracket escapes stay as they are and stripped braces do
            /// not come back.
            /// </summary>
            public static string UnescapeFromSendKeys(string keys) => keys.Replace("{CTRL}", "^").Replace("{SHIFT}", "+").Replace("{ALT}", "%").Replace("{+}", "{107}");

            /// <summary>
            /// Top-row and keypad digits map to the same digit text. Keys.Add maps to "{107}", the
            /// same code that EscapeForSendKeys turns into {+}, and Return maps to "~".
            /// </summary>
            public static Dictionary<Keys, string> KeyNameMap()
            {
                if (keyNameMap == null)
                {
                    keyNameMap = new Dictionary<Keys, string>();
                    keyNameMap.Add(Keys.Back, "{BACKSPACE}");
                    keyNameMap.Add(Keys.Capital, "{CAPSLOCK}");
                    keyNameMap.Add(Keys.Clear, "{CLEAR}");
                    keyNameMap.Add(Keys.OemClear, "{CLEAR}");
                    keyNameMap.Add(Keys.Delete, "{DELETE}");
                    keyNameMap.Add(Keys.Down, "{DOWN}");
                    keyNameMap.Add(Keys.End, "{END}");
                    keyNameMap.Add(Keys.Return, "~");
                    keyNameMap.Add(Keys.Escape, "{ESCAPE}");
                    keyNameMap.Add(Keys.Help, "{HELP}");
                    keyNameMap.Add(Keys.Home, "{HOME}");
                    keyNameMap.Add(Keys.Insert, "{INSERT}");
                    keyNameMap.Add(Keys.Left, "{LEFT}");
                    keyNameMap.Add(Keys.NumLock, "{NUMLOCK}");
                    keyNameMap.Add(Keys.Next, "{PGDN}");
                    keyNameMap.Add(Keys.Prior, "{PGUP}");
                    keyNameMap.Add(Keys.Right, "{RIGHT}");
                    keyNameMap.Add(Keys.Scroll, "{SCROLLLOCK}");
                    keyNameMap.Add(Keys.Tab, "{TAB}");
                    keyNameMap.Add(Keys.Up, "{UP}");
                    keyNameMap.Add(Keys.D0, "0");
                    keyNameMap.Add(Keys.D1, "1");
                    keyNameMap.Add(Keys.D2, "2");
                    keyNameMap.Add(Keys.D3, "3");
                    keyNameMap.Add(Keys.D4, "4");
                    keyNameMap.Add(Keys.D5, "5");
                    keyNameMap.Add(Keys.D6, "6");
                    keyNameMap.Add(Keys.D7, "7");
                    keyNameMap.Add(Keys.D8, "8");
                    keyNameMap.Add(Keys.D9, "9");
                    keyNameMap.Add(Keys.NumPad0, "0");
                    keyNameMap.Add(Keys.NumPad1, "1");
                    keyNameMap.Add(Keys.NumPad2, "2");
                    keyNameMap.Add(Keys.NumPad3, "3");
                    keyNameMap.Add(Keys.NumPad4, "4");
                    keyNameMap.Add(Keys.NumPad5, "5");
                    keyNameMap.Add(Keys.NumPad6, "6");
                    keyNameMap.Add(Keys.NumPad7, "7");
                    keyNameMap.Add(Keys.NumPad8, "8");
                    keyNameMap.Add(Keys.NumPad9, "9");
                    keyNameMap.Add(Keys.Add, "{107}");
                    keyNameMap.Add(Keys.F1, "{F1}");
                    keyNameMap.Add(Keys.F2, "{F2}");
                    keyNameMap.Add(Keys.F3, "{F3}");
                    keyNameMap.Add(Keys.F4, "{F4}");
                    keyNameMap.Add(Keys.F5, "{F5}");
                    keyNameMap.Add(Keys.F6, "{F6}");
                    keyNameMap.Add(Keys.F7, "{F7}");
                    keyNameMap.Add(Keys.F8, "{F8}");
                    keyNameMap.Add(Keys.F9, "{F9}");
                    keyNameMap.Add(Keys.F10, "{F10}");
                    keyNameMap.Add(Keys.F11, "{F11}");
                    keyNameMap.Add(Keys.F12, "{F12}");
                    keyNameMap.Add(Keys.F13, "{F13}");
                    keyNameMap.Add(Keys.F14, "{F14}");
                    keyNameMap.Add(Keys.F15, "{F15}");
                }
                return keyNameMap;
            }
        }

        /// <summary>
        /// Holds one macro's entry: Key is the macro name used for lookups and for the setting
        /// name, plus display text, a description and the bound key strings.
        /// </summary>
        public sealed class ShortcutCommand : JalbeVex.Common.DisposableEx
        {
            private List<string> shortcutKeys;

            private string key;

            private string text;

            private string description;

            /// <summary>
            /// SetKey must run before SetShortcutKeys, because the setting name is built from
            /// Key().
            /// </summary>
            public ShortcutCommand(string key, string text, string description, List<string> shortcutKeys)
            {
                SetKey(key);
                SetShortcutKeys(shortcutKeys);
                Text = text;
                Description = description;
            }

            public override void DisposeManagedResources()
            {
                shortcutKeys?.Clear();
                shortcutKeys = null;
            }

            public override void DisposeNativeResources()
            {
            }

            public string Key() => key;

            public void SetKey(string value)
            {
                key = value;
            }

            public string Text
            {
                get => text;
                set
                {
                    text = value;
                }
            }

            public string Description
            {
                get => description;
                set
                {
                    description = value;
                }
            }

            public List<string> GetShortcutKeys() => shortcutKeys;

            /// <summary>
            /// Keeps the caller's list instance, so keys added later through GetShortcutKeys appear
            /// here but are not in the saved setting, which is written only now. Example: macro
            /// "Report" with ["^r"] stores "^r" under "ShortcutKeys_Report".
            /// </summary>
            public void SetShortcutKeys(List<string> value)
            {
                shortcutKeys = value;
                string joined = string.Join(",", shortcutKeys);
                ServiceRegistry.GetDataAccess().TryUpdateSetting("ShortcutKeys_" + Key(), joined);
            }
        }

        /// <summary>
        /// Raised after UpdateShortcut or ClearShortcut changes a command.
        /// </summary>
        public delegate void ShortcutChangedHandler(ShortcutCommand command);

        public ShortcutChangedHandler ShortcutChanged;
		/// <summary>
		/// Lookups match on Key() against a macro name.
		/// </summary>
		public List<ShortcutCommand> Commands = new List<ShortcutCommand>();

		/// <summary>
		/// Sets Commands to null, so the other members cannot be used after disposal.
		/// </summary>
		public override void DisposeManagedResources()
        {
            foreach (ShortcutCommand item in Commands)
            {
                item.Dispose();
            }
            Commands.Clear();
            Commands = null;
        }

        public override void DisposeNativeResources()
        {
        }

        /// <summary>
        /// SingleOrDefault throws if two commands share macroName. A blank shortcutKey leaves an
        /// empty key list, which is still saved.
        /// </summary>
        public void UpdateShortcut(string macroName, string shortcutText, string description, string shortcutKey)
        {
            ShortcutCommand shortcutCommand = Commands.SingleOrDefault(command => command.Key() == macroName);
            List<string> keys = new List<string>();
            if (!string.IsNullOrWhiteSpace(shortcutKey))
            {
                keys.Add(shortcutKey);
            }
            if (shortcutCommand == null)
            {
                shortcutCommand = new ShortcutCommand(macroName, shortcutText, description, keys);
                Commands.Add(shortcutCommand);
            }
            else
            {
                shortcutCommand.SetKey(macroName);
                shortcutCommand.SetShortcutKeys(keys);
                shortcutCommand.Text = shortcutText;
                shortcutCommand.Description = description;
            }
            // The keypad variant is added after SetShortcutKeys has saved the setting, so only the
            // typed key is stored.
            string text = ToNumPadKey(shortcutKey);
            if (text != null)
            {
                shortcutCommand.GetShortcutKeys().Add(text);
            }
            // Each key is bound in its own try block, so a key the host rejects does not stop the
            // keys after it from being bound.
            if (!string.IsNullOrWhiteSpace(shortcutKey))
            {
                foreach (string item in shortcutCommand.GetShortcutKeys())
                {
                    try
                    {
                        ServiceRegistry.GetAppServices().App.OnKey(item, macroName);
                    }
                    catch
                    {
                    }
                }
            }
            if (ShortcutChanged != null)
            {
                ShortcutChanged(shortcutCommand);
            }
        }

        /// <summary>
        /// Swaps a trailing digit for its numeric-keypad virtual-key code. Keypad 0 is 96 and the
        /// backtick character is 96, so "^1" becomes "^{97}". Keys that do not end in a digit give
        /// null.
        /// </summary>
        private static string ToNumPadKey(string shortcutKey)
        {
            if (string.IsNullOrWhiteSpace(shortcutKey))
            {
                return null;
            }
            char c = shortcutKey.Last();
            if (char.IsNumber(c))
            {
                int digit = int.Parse(c.ToString());
                int keyCode = '`' + digit;
                return shortcutKey.Substring(0, shortcutKey.Length - 1) + string.Format("{{{0}}}", keyCode);
            }
            return null;
        }

        /// <summary>
        /// The matches are copied with ToList before the loop. Each key is unbound, but the loop
        /// has no try, so an OnKey failure ends the loop. The list is then emptied without
        /// rewriting the saved setting, and the event fires once per match.
        /// </summary>
        public void ClearShortcut(string macroName)
        {
            IEnumerable<ShortcutCommand> matches = (from command in Commands
                                                       where command.Key() == macroName
                                                       select command).ToList();
            foreach (ShortcutCommand item in matches)
            {
                foreach (string key in item.GetShortcutKeys())
                {
                    ServiceRegistry.GetAppServices().App.OnKey(key, Type.Missing);
                }
                item.GetShortcutKeys().Clear();
                if (ShortcutChanged != null)
                {
                    ShortcutChanged(item);
                }
            }
        }

        /// <summary>
        /// Unbinds each key and ignores failures, so the remaining keys are still processed.
        /// </summary>
        public void ReleaseKeys(List<string> keys)
        {
            foreach (string item in keys)
            {
                try
                {
                    ServiceRegistry.GetAppServices().App.OnKey(item, Type.Missing);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Opens the manager form modally and passes it this instance, so the form works on the
        /// same Commands list and event.
        /// </summary>
        public void ShowFormShortcutManager()
        {
            new Forms.FormShortcutManager(this).ShowDialog();
        }
    }
}

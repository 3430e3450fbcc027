/*
 * Tests how the add-in's keyboard shortcuts are read from the FD_FORMULAS settings at load, bound
 * in Excel, saved when changed, and set through the shortcut dialog. Each test does its add-in
 * work inside AddInDomain.Run and returns one joined string that the assertion compares whole, so
 * the order of the joined parts matters. The constructor and Dispose both blank the two shortcut
 * settings, so each test starts and ends with no stored keys.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelStandIn;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins.Forms;
using JalbeVex.CommonForExcelAddins.Utilities;
using JalbeVex.FormulaSpy.Services;
using JalbeVex.FormulaSpy.Shortcuts;
using Xunit;

// Every load of the add-in writes the keys into its one settings file, so no two tests may run at
// once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalbeVex.FormulaSpy.Tests
{
    public class ShortcutTests : IDisposable
    {
        public ShortcutTests()
        {
            // Clears first as well, so a key left by an earlier run that stopped early does not
            // reach this test.
            Dispose();
        }

        /// <summary>
        /// Leaves the add-in's settings with no keys.
        /// </summary>
        public void Dispose()
        {
            // Writes empty strings rather than leaving old values; the first test shows that a
            // stored key is bound at load, so a leftover would add bindings.
            var settings = new SettingsDataAccess("FD_FORMULAS");
            settings.TryUpdateSetting("ShortcutKeys_ShowPrecedentsExplorer", "");
            settings.TryUpdateSetting("ShortcutKeys_ShowDependentsExplorer", "");
        }

        /// <summary>
        /// Sorts the bindings by key and writes each as key:command, so the expected text does not
        /// depend on the order in which the add-in bound them; with no bindings it gives an empty
        /// string, which the second test expects.
        /// </summary>
        private static string Bound(XlApplication excel) => string.Join(" ", excel.KeyBindings.OrderBy(b => b.Key).Select(b => b.Key + ":" + b.Value));

        [Fact]
        public void StoredKeysAreBoundAtStartWithTheirKeypadTwinAndAPressedKeyRunsTheCommand()
        {
            // Stored before the load so the add-in finds ^5 at start; the expected text shows that
            // ^{101}, its keypad twin, is bound to the same command.
            new SettingsDataAccess("FD_FORMULAS").TryUpdateSetting("ShortcutKeys_ShowPrecedentsExplorer", "^5");
            string seen = AddInDomain.Run(() =>
            {
                XlApplication excel = AddInDomain.LoadInto("Sheet1!A1=1");
                // Presses the keypad key, reads the caption of the first open form to see which
                // explorer it opened, then presses ^6, which has no binding; the expected text
                // shows that an unbound key gives an empty string.
                return Bound(excel) + " | " + excel.PressKey("^{101}") + " " + Application.OpenForms[0].Text + " | " + excel.PressKey("^6");
            });

            Assert.Equal("^{101}:ShowPrecedentsExplorer ^5:ShowPrecedentsExplorer | ShowPrecedentsExplorer Precedents of Sheet1!A1 | ", seen);
        }

        [Fact]
        public void AChangedKeyIsSavedAndBoundAfterARestartWhileClearingAndUnloadingOnlyUnbind()
        {
            string first = AddInDomain.Run(() =>
            {
                XlApplication excel = AddInDomain.LoadInto("Sheet1!A1=1");
                // The changed key is bound at once and also written to the Settings value that is
                // read on the next line.
                ShortcutManager.UpdateShortcut(ShortcutManager.Command.ShowDependentsExplorer, "^+d");
                string changed = Bound(excel) + " " + Settings.Instance.ShortcutKeys_ShowDependentsExplorerForm;
                // Clearing removes only the Excel binding: the restart below still binds ^+d, so
                // the saved setting is left in place.
                ShortcutManager.ClearShortcut(ShortcutManager.Command.ShowDependentsExplorer);
                string cleared = Bound(excel);
                ShortcutManager.UpdateShortcut(ShortcutManager.Command.ShowPrecedentsExplorer, "^+p");
                // After Unload no binding is left, yet the ^+p set just before it still shows up
                // after the restart.
                AddInHost.Unload();
                return changed + " | " + cleared + " | " + Bound(excel);
            });
            // A new load in a fresh domain reads the settings file again, so it sees what the
            // first run saved.
            string restarted = AddInDomain.Run(() => Bound(AddInDomain.LoadInto("Sheet1!A1=1")));

            Assert.Equal("^+d:ShowDependentsExplorer ^+d |  | ", first);
            Assert.Equal("^+d:ShowDependentsExplorer ^+p:ShowPrecedentsExplorer", restarted);
        }

        [Fact]
        public void TheDialogGivesTheSelectedCommandThePressedKeyInPlaceOfItsOldOne()
        {
            string seen = AddInDomain.Run(() =>
            {
                XlApplication excel = AddInDomain.LoadInto("Sheet1!A1=1");
                // Gives the command a key first, so the dialog has an old key to replace.
                ShortcutManager.UpdateShortcut(ShortcutManager.Command.ShowPrecedentsExplorer, "^+p");
                string shown = null;
                // The dialog is driven from a timer tick, since shown is read only after
                // AddInHost.Run returns; the timer fires every 10 ms until the form is open.
                var timer = new Timer { Interval = 10, Enabled = true };
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.OfType<FormShortcutManager>().FirstOrDefault();
                    if (form == null)
                        return;
                    // Stops before acting, so a later tick cannot drive the form a second time.
                    timer.Stop();
                    try
                    {
                        form.commandList.Items[0].Selected = true;
                        // A press of Shift alone is captured and applied before the real chord; in
                        // the end the list and the binding hold only Ctrl+Shift+F2.
                        form.CaptureKey(null, new KeyEventArgs(Keys.ShiftKey | Keys.Shift));
                        form.Apply(form.assignButton, EventArgs.Empty);
                        form.CaptureKey(null, new KeyEventArgs(Keys.F2 | Keys.Control | Keys.Shift));
                        form.Apply(form.assignButton, EventArgs.Empty);
                        // Column 2 of each row holds the key that is shown; the second command has
                        // none.
                        shown = string.Join(", ", form.commandList.Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[2].Text));
                    }
                    finally
                    {
                        // Closed in finally so the dialog goes away and Run returns even if a step
                        // throws.
                        form.Close();
                    }
                };
                AddInHost.Run("ShowFormShortcutManager");
                return shown + " | " + Bound(excel) + " " + Settings.Instance.ShortcutKeys_ShowPrecedentsExplorerForm;
            });

            // The binding and the setting hold the chord in SendKeys form, ^+{F2}, while the
            // dialog shows it as {CTRL}{SHIFT}F2.
            Assert.Equal("Show Precedents Explorer.={CTRL}{SHIFT}F2, Show Precedents Explorer (in dependents mode).= | ^+{F2}:ShowPrecedentsExplorer ^+{F2}", seen);
        }

        [Fact]
        public void TheAddKeyIsWrittenForSendKeysAsAPlus()
        {
            // SendKeys reads a bare + as Shift, so the Add key has to be written as {+}.
            Assert.Equal("{CTRL}{+}", ShortcutUtility.KeyMapping.EscapeForSendKeys("^{107}"));
        }
    }
}

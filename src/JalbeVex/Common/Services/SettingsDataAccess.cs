/*
 * Keeps settings as child elements of one root element in an XML file, which is read once in the
 * constructor and then held in memory. Getters read the in-memory document and fall back to a
 * default for a missing value. Every change goes through Write, which replaces or adds the element
 * and then saves the whole file. Form bounds travel the same path, kept under the form's name.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Colors;

namespace JalbeVex.Common.Services
{
    /// <summary>
    /// The settings, kept as one XML file in the user's application-data folder, under
    /// JalbeVex\&lt;section&gt;. Each change is written at once.
    /// </summary>
    public sealed class SettingsDataAccess : IDataAccess
    {
        private readonly string filePath;
        private XmlDocument document = new XmlDocument();
        private readonly XmlElement root;

        public SettingsDataAccess(string section)
        {
            Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalbeVex", section);
            filePath = Path.Combine(Folder, "settings.xml");
            // This is decided before loading, so a file that exists but fails to parse still does
            // not count as a first run.
            IsFirstRun = !File.Exists(filePath);
            try
            {
                if (!IsFirstRun)
                    document.Load(filePath);
            }
            catch (XmlException)
            {
                // An unreadable file is replaced by the defaults on the next write.
                document = new XmlDocument();
            }
            // A missing or discarded file starts from an empty "Settings" root, which the first
            // Write saves.
            root = document.DocumentElement ?? (XmlElement)document.AppendChild(document.CreateElement("Settings"));
        }

        /// <summary>
        /// The folder that holds the settings file.
        /// </summary>
        public string Folder { get; }

        public bool IsFirstRun { get; }

        public DateTime LastUpdateCheck
        {
            // Reads as DateTime.MinValue until a check has been recorded.
            get { return XmlSettingsHelper.GetDateTime(root, "LastUpdateCheck", DateTime.MinValue); }
            set { Write("LastUpdateCheck", value); }
        }

        public int FormulaBarIndentSize => XmlSettingsHelper.GetInt(root, "FormulaBarIndentSize", 4);

        public bool IsFormulaViewerRangesColored => XmlSettingsHelper.GetBool(root, "IsFormulaViewerRangesColored", true);

        public string LicenseEmail => XmlSettingsHelper.GetString(root, "LicenseEmail", "");

        public string UpdateAddress => XmlSettingsHelper.GetString(root, "UpdateAddress", "");

        public string ShortcutKeys_ShowPrecedentsExplorer => XmlSettingsHelper.GetString(root, "ShortcutKeys_ShowPrecedentsExplorer", "");

        public string ShortcutKeys_ShowDependentsExplorer => XmlSettingsHelper.GetString(root, "ShortcutKeys_ShowDependentsExplorer", "");

        public bool TryUpdateSetting(string key, string value)
        {
            try
            {
                Write(key, value);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Kept under the form's name as "x,y,width,height;extra"; a minimised or maximised form
        /// keeps its normal bounds.
        /// </summary>
        public void UpsertFormSettings(Form form, string extra)
        {
            // RestoreBounds gives the normal bounds while the form is minimised or maximised.
            Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            // A form at 10,20 sized 300 by 200 with extra "abc" is kept as "10,20,300,200;abc". A
            // null extra leaves nothing after the ";", so it reads back as an empty string.
            Write(form.Name, string.Join(",", bounds.X, bounds.Y, bounds.Width, bounds.Height) + ";" + extra);
        }

        public void ApplyFormSettings(Form form, out string extra)
        {
            extra = null;
            // The split makes at most two parts, so an extra that contains ";" comes back whole. A
            // missing setting gives one part, which leaves extra null.
            string[] kept = XmlSettingsHelper.GetString(root, form.Name, "").Split(new[] { ';' }, 2);
            if (kept.Length < 2)
                return;
            int[] bounds = kept[0].Split(',').Select(int.Parse).ToArray();
            extra = kept[1];
            // A manual start position keeps the form at the restored bounds instead of letting
            // Windows place it.
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(bounds[0], bounds[1], bounds[2], bounds[3]);
        }

        private void Write(string key, object value)
        {
            XmlNode node = XmlSettingsHelper.CreateValueElement(document, key, value);
            // The key is used as an XPath to find the existing child; replacing that match keeps
            // one element per key written here.
            XmlNode old = root.SelectSingleNode(key);
            if (old != null)
                root.ReplaceChild(node, old);
            else
                root.AppendChild(node);
            // The folder may not exist yet on a first run.
            Directory.CreateDirectory(Folder);
            document.Save(filePath);
        }
    }
}

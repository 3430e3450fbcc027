/*
 * Writes setting values as XML element text and reads them back from child nodes selected by name.
 * A reader returns its default when the node is missing. Writer and readers share formats: colors
 * as "A,R,G,B" and dates as yyyy-MM-dd. On unparsable text, GetBool and GetInt throw, while
 * GetDateTime and GetColor return the default.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Colors {
    internal static class XmlSettingsHelper {
        public static XmlNode CreateValueElement(XmlDocument xmlDocument, string name, object value) {
            XmlNode node = xmlDocument.CreateElement(name);
            if (value is Color) {
                var col = (Color)value;
                // Opaque red is written as "255,255,0,0", which GetColor parses back in the same
                // A,R,G,B order.
                node.InnerText = string.Format("{0},{1},{2},{3}", col.A, col.R, col.G, col.B);
            } else if (value is DateTime) {
                // Keeps only the date, which matches the exact format GetDateTime parses; the time
                // of day is lost.
                node.InnerText = ((DateTime)value).ToString("yyyy-MM-dd");
            } else if (value is int?) {
                int? intValue = value as int?;
                node.InnerText = intValue.HasValue ? intValue.Value.ToString() : String.Empty;
            } else {
                if (value == null) {
                    value = string.Empty;
                }
                node.InnerText = value.ToString();
            }
            return node;
        }

        public static string GetString(XmlNode itemConfigs, string settingName, string defaultValue) {
            // settingName is an XPath evaluated relative to itemConfigs, so a plain name selects
            // the first child element with that name.
            XmlNode node = itemConfigs.SelectSingleNode(settingName);
            if (node != null) {
                // An element that exists but is empty yields "", not the default.
                return node.InnerText;
            }
            return defaultValue;
        }

        public static DateTime GetDateTime(XmlNode itemConfigs, string settingName, DateTime defaultValue) {
            XmlNode node = itemConfigs.SelectSingleNode(settingName);
            DateTime dateValue;
            // Only exact yyyy-MM-dd text, parsed with the invariant culture, is accepted; anything
            // else gives the default.
            if ((node != null) && (DateTime.TryParseExact(node.InnerText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))) {
                return dateValue;
            }
            return defaultValue;
        }

        public static bool GetBool(XmlNode itemConfigs, string settingName, bool defaultValue) {
            XmlNode node = itemConfigs.SelectSingleNode(settingName);
            if (node != null) {
                bool result;
                // bool.TryParse accepts "True" or "false" in any case, which covers the text that
                // bool.ToString writes.
                if (bool.TryParse(node.InnerText, out result)) {
                    return result;
                }
                throw new Exception("Setting value expected to be boolean but is not: " + node.InnerText);
            }
            return defaultValue;
        }

        public static Color GetColor(XmlNode itemConfigs, string settingName, Color defaultColor) {
            XmlNode node = itemConfigs.SelectSingleNode(settingName);
            if (node != null) {
                try {
                    // HTML notation such as "#FF0000" is handled by ColorTranslator.
                    if (node.InnerText.StartsWith("#")) {
                        return  ColorTranslator.FromHtml(node.InnerText);
                    }
                    if (node.InnerText.Contains(",")) {
                        string[] values = node.InnerText.Split(new char[] {
                            ','
                        });
                        // Exactly four parts are required. A parse failure or an out-of-range
                        // component throws and is caught below, and text with neither "#" nor a
                        // comma falls through to the default.
                        if (values.Length == 4) {
                            return  Color.FromArgb(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]), int.Parse(values[3]));
                        }
                        return defaultColor;
                    }
                }
                catch {
                    return defaultColor;
                }
            }
            return defaultColor;
        }

        public static int GetInt(XmlNode itemConfigs, string settingName, int defaultValue) {
            XmlNode node = itemConfigs.SelectSingleNode(settingName);
            if (node != null) {
                int result;
                if (Int32.TryParse(node.InnerText, out result)) {
                    return result;
                }
                throw new Exception("Setting value expected to be integer but is not: " + node.InnerText);
            }
            return defaultValue;
        }
    }
}

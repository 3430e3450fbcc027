/*
 * Gives each distinct identifier, ignoring case, a color from an Excel-version palette. Colors are
 * handed out in order of first request and wrap around when the palette runs out, and each color
 * has one cached solid brush. The palette list and the brushes are built together on the first
 * access to ColorList. Disposing the palette disposes those brushes.
 */
using System.Collections.Generic;
using System.Drawing;
using JalbeVex.Common;
using JalbeVex.Common.Services.Enums;

namespace Colors {
    public sealed class ColorPalette : DisposableEx {
        private readonly ExcelVersions _excelVersions;

        /// <summary>
        /// Stays null until ColorList is first read, which fills it and the brush dictionary in one
        /// pass.
        /// </summary>
        private List<Color> _list;

        /// <summary>
        /// Holds one brush per palette color. Every color that GetColor returns comes from
        /// ColorList, so GetBrush's lookup finds a brush for it.
        /// </summary>
        private Dictionary<Color, Brush> _brushDictionary = new Dictionary<Color, Brush>();
        private readonly Dictionary<string, Color> _nameToColor = new Dictionary<string, Color>();

        public ColorPalette(ExcelVersions excelVersions) {
            _excelVersions = excelVersions;
        }

        public override void DisposeManagedResources() {
            if (_brushDictionary != null) {
                foreach (Brush brush in _brushDictionary.Values) {
                    brush.Dispose();
                }
            }
            _brushDictionary.Clear();
            _brushDictionary = null;
        }

        public override void DisposeNativeResources() { }

        private List<Color> ColorList {
            get {
                if (_list == null) {

                    _list = new List<Color>();
                    foreach (Color color in ExcelPalettes.GetColors(_excelVersions)) {
                        _list.Add(color);
                        _brushDictionary.Add(color, new SolidBrush(color));
                    }
                }
                return _list;
            }
        }

        /// <summary>
        /// Returns a brush for a color
        /// </summary>
        /// <param name="identifier">A string identifing the key of the color</param>
        /// <returns></returns>
        public Brush GetBrush(string identifier) {
            var color = GetColor(identifier);
            return _brushDictionary[color];
        }

        /// <summary>
        /// Returns a color for a given identifier string
        /// </summary>
        /// <param name="identifier">A string identifing the key of the color</param>
        /// <returns></returns>
        public Color GetColor(string identifier) {
            // Lowercasing makes "Sales" and "SALES" share one color.
            identifier = identifier.ToLowerInvariant();
            if (_nameToColor.ContainsKey(identifier)) {
                return _nameToColor[identifier];
            }
            // The number of identifiers already assigned picks the slot. With seven colors, the
            // eighth new identifier gets index 7, and 7 % 7 wraps it back to the first color.
            int index = _nameToColor.Keys.Count;
            Color color = ColorList[index % ColorList.Count];
            _nameToColor.Add(identifier, color);
            return color;
        }
    }
}

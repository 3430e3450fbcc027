/*
 * Loads the ribbon's button images from PNG files embedded in the assembly and hands them out by
 * enum key. The Images property builds the whole cache on its first read, walking the filename
 * table and turning each entry into a Bitmap through GetImage. Later reads return the same
 * dictionary.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace JalbeVex.FormulaSpy.Ribbon {
    public static class RibbonImageService {
        public enum ImageTypes {
            imgCellFind_32,
            imgWarning_32,
            imgExploreMode_16,
            imgBrush_16,
            imgWatch_16,
            imgFormat_16,
            imgCustomFunctions_16,
            imgRelationships_16
        }

        /// <summary>
        /// Images is built by walking the keys of this table, not the enum, so an enum value with
        /// no entry here never appears in Images.
        /// </summary>
        private static Dictionary<ImageTypes, string> ImageFilenames = new Dictionary<ImageTypes, string> {
            { ImageTypes.imgCellFind_32, "watch-info_32.png" },
            { ImageTypes.imgWarning_32, "warning_32.png" },
            { ImageTypes.imgExploreMode_16, "function-info_16.png" },
            { ImageTypes.imgBrush_16, "health_16.png" },
            { ImageTypes.imgWatch_16, "watch_16.png" },
            { ImageTypes.imgFormat_16, "cells_format_as_table_16.png" },
            { ImageTypes.imgCustomFunctions_16, "function_library-user_16.png" },
            { ImageTypes.imgRelationships_16, "relationships_16.png" }
        };

        private static Dictionary<ImageTypes, Bitmap> _Images = null;
        public static Dictionary<ImageTypes, Bitmap> Images {
            get {
                // Null marks the cache as not yet built; once the first read fills it, it is
                // reused.
                if(_Images == null) {
                    _Images = new Dictionary<ImageTypes, Bitmap>();

                    Assembly asm = Assembly.GetExecutingAssembly();
                    foreach(ImageTypes key in ImageFilenames.Keys) {
                        string filename = ImageFilenames[key];

                        _Images.Add(key, GetImage(asm, filename));
                    }
                }

                return _Images;
            }
        }

        private static Bitmap GetImage(Assembly assembly, string filename) {
            // The manifest name is the fixed prefix plus the filename, so "watch_16.png" becomes
            // "JalbeVex.FormulaSpy.Ribbon.Images.watch_16.png". A name with no matching resource
            // gives a null stream, and creating the Bitmap then fails.
            using(Stream stm = assembly.GetManifestResourceStream("JalbeVex.FormulaSpy.Ribbon.Images." + filename)) {
                return new Bitmap(stm);
            }
        }
    }
}

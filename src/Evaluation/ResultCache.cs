/*
 * Keeps a static, process-wide dictionary of cached results keyed by string. Each CachedResult
 * records the result text, the execution time, an error flag and, for range results, the address,
 * sheet name and a single-cell flag. Its state is reached through a mix of public fields,
 * properties and Get/Set methods.
 */
using System;
using System.Collections.Generic;

namespace Evaluation {
    public sealed class ResultCache {
        /// <summary>
        /// Static, so every part of the assembly that uses the cache shares this one dictionary.
        /// </summary>
        internal static Dictionary<string, CachedResult> results = new Dictionary<string, CachedResult>();

        public sealed class CachedResult {
            public string Value;
            /// <summary>
            /// Neither constructor sets Row; it stays null until assigned.
            /// </summary>
            public long? Row;
            public TimeSpan ExecutionTime;

            private bool _isRange;
            private bool _isRangeSingleCell;
            private string _rangeAddress;
            private string _sheetName;
            private bool _isError;
            /// <summary>
            /// StartRow and EndRow are set only through their setter methods after construction,
            /// and are null otherwise.
            /// </summary>
            private long? _startRow;
            private long? _endRow;

            /// <summary>
            /// The non-range constructor leaves the address and sheet name null and the single-cell
            /// flag false.
            /// </summary>
            public CachedResult(string value, TimeSpan executionTime, bool isError = false) {
                Value = value;
                ExecutionTime = executionTime;
                IsRange = false;
                IsError = isError;
            }

            public CachedResult(string value, TimeSpan executionTime, bool isRange, bool isRangeSingleCell, string rangeAddress, string sheetName, bool isError = false) {
                Value = value;
                ExecutionTime = executionTime;
                IsRange = isRange;
                SetRangeSingleCell(isRangeSingleCell);
                SetRangeAddress(rangeAddress);
                SheetName = sheetName;
                IsError = isError;
            }

            public bool GetIsRange() {
                return _isRange;
            }

            /// <summary>
            /// This property can only be written; reading goes through GetIsRange.
            /// </summary>
            public bool IsRange {
                set {
                    _isRange = value;
                }
            }

            public void SetRangeSingleCell(bool isRangeSingleCell) {
                _isRangeSingleCell = isRangeSingleCell;
            }

            public string GetRangeAddress() {
                return _rangeAddress;
            }

            public void SetRangeAddress(string rangeAddress) {
                _rangeAddress = rangeAddress;
            }

            public string SheetName {
                get {
                    return _sheetName;
                }
                set {
                    _sheetName = value;
                }
            }

            public bool IsError {
                get {
                    return _isError;
                }
                set {
                    _isError = value;
                }
            }

            public void SetStartRow(long? startRow) {
                _startRow = startRow;
            }

            public void SetEndRow(long? endRow) {
                _endRow = endRow;
            }
        }
    }
}

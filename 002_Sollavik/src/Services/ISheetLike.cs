/*
 * Gives row-and-column access to a sheet of text cells; ArraySheet backs it with nested lists,
 * using 1-based row and column numbers.
 */
using System;
using System.Collections.Generic;

namespace Sollavik.Services
{
    public interface ISheetLike
    {
        string Name { get; }
        int FirstRow { get; }
        int LastRow { get; }
        int FirstCol { get; }
        int LastCol { get; }
        string Cell(int row, int col);
    }

    public sealed class ArraySheet : ISheetLike
    {
        private readonly IReadOnlyList<IReadOnlyList<string>> _rows;
        private readonly int _cols;
        private readonly string _name;

        /// <summary>
        /// A null name or null row list becomes empty. The column count is the length of the
        /// longest row, so rows may be ragged.
        /// </summary>
        public ArraySheet(string name, IReadOnlyList<IReadOnlyList<string>> rows)
        {
            _name = name ?? LOC.PRAZAN;
            _rows = rows ?? Array.Empty<IReadOnlyList<string>>();
            int cols = 0;
            foreach (var r in _rows)
                if (r.Count > cols) cols = r.Count;
            _cols = cols;
        }

        public string Name => _name;
        public int FirstRow => 1;
        public int LastRow => _rows.Count;
        public int FirstCol => 1;
        public int LastCol => _cols;

        /// <summary>
        /// Positions outside the sheet, positions past the end of a short row, and null cells all
        /// read as empty text; for example, row 2, column 3 reads _rows[1][2].
        /// </summary>
        public string Cell(int row, int col)
        {
            if (row < 1 || row > _rows.Count) return LOC.PRAZAN;
            var r = _rows[row - 1];
            if (col < 1 || col > r.Count) return LOC.PRAZAN;
            return r[col - 1] ?? LOC.PRAZAN;
        }
    }
}

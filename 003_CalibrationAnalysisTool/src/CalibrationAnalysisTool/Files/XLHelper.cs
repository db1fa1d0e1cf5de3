using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;

namespace CalibrationAnalysisTool.Files
{
    /// <summary>
    /// Class for defining operations on XL documents
    /// </summary>
    public static class XLHelper
    {
        /// <summary>
        /// Get worksheet by name
        /// </summary>
        /// <param name="document">Document to search in</param>
        /// <param name="sheetName">Name of worksheet</param>
        public static WorksheetPart GetWorksheetPartByName(SpreadsheetDocument document, string sheetName)
        {
            IEnumerable<Sheet> sheets = document.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().Where(s => s.Name == sheetName);
            // Only the first sheet with a matching name is used; null comes back when none
            // matches, so callers must check before use.
            if (sheets.Count() == 0)
            {
                return null; ;
            }

            string relationshipId = sheets.First().Id.Value;

            return (WorksheetPart)document.WorkbookPart.GetPartById(relationshipId);
        }

        /// <summary>
        /// Find a row with given index in worksheet
        /// </summary>
        /// <param name="worksheet">Worksheet to search in</param>
        /// <param name="rowIndex">Index of the row</param>
        public static Row GetRow(Worksheet worksheet, int rowIndex)
        {
            // Matches on the stored RowIndex, not on position in SheetData, so rows that are
            // missing or out of order do not shift the result. Null when absent.
            return worksheet.GetFirstChild<SheetData>().Elements<Row>().Where(r => (uint)r.RowIndex == rowIndex).FirstOrDefault();
        }

        /// <summary>
        /// Remove a row with given index from worksheet
        /// </summary>
        /// <param name="worksheet">Worksheet to search in</param>
        /// <param name="rowIndex">Index of the row</param>
        public static void RemoveRow(Worksheet worksheet, int rowIndex)
        {
            Row row = GetRow(worksheet, rowIndex);
            if (row != null)
            {
                // Only the row element is taken out; later rows keep their RowIndex, and merge
                // ranges that reach into the row stay in place.
                row.Remove();
            }
        }

        /// <summary>
        /// Create another row in worksheet
        /// </summary>
        /// <param name="data">Sheet data to search in</param>
        /// <param name="rowIndex">Index of new row</param>
        /// <param name="text">Row name</param>
        public static void AddRow(SheetData data, int rowIndex, string columnName, string text, uint styleIndex)
        {
            // The row is appended at the end of SheetData whatever its index, and nothing checks
            // for an existing row with that index. Spreadsheet readers expect rows in ascending
            // order with unique indexes, so callers must add rows in order.
            Row row = new Row { RowIndex = (uint)rowIndex };
            Cell cell = new Cell
            {
                DataType = CellValues.InlineString,
                CellReference = columnName + row.RowIndex,
                StyleIndex = styleIndex
            };
            // An inline string keeps the text in the cell itself, so no shared string table entry
            // is needed.
            cell.AppendChild(new InlineString(new Text(text)));
            row.AppendChild(cell);
            data.AppendChild(row);
        }

        /// <summary>
        /// Create new styles in for document
        /// </summary>
        /// <param name="stylesPart">Styles location in document</param>
        public static uint AddStyles(WorkbookStylesPart stylesPart)
        {
            // Five fonts are added in the order SandyBrown, Red, Green, Blue, Black. The counts
            // are raised by hand because appending children does not update the Count attributes.
            stylesPart.Stylesheet.Fonts.Count += 5;
            // WPF brush strings look like "#AARRGGBB"; dropping "#" leaves the ARGB hex form the
            // spreadsheet colour expects.
            stylesPart.Stylesheet.Fonts.AppendChild(new Font { Color = new Color { Rgb = new HexBinaryValue(Brushes.SandyBrown.ToString().Replace("#", "")) } });
            stylesPart.Stylesheet.Fonts.AppendChild(new Font { Color = new Color { Rgb = new HexBinaryValue(Brushes.Red.ToString().Replace("#", "")) } });
            stylesPart.Stylesheet.Fonts.AppendChild(new Font { Color = new Color { Rgb = new HexBinaryValue(Brushes.Green.ToString().Replace("#", "")) } });
            stylesPart.Stylesheet.Fonts.AppendChild(new Font { Color = new Color { Rgb = new HexBinaryValue(Brushes.Blue.ToString().Replace("#", "")) } });
            stylesPart.Stylesheet.Fonts.AppendChild(new Font { Color = new Color { Rgb = new HexBinaryValue(Brushes.Black.ToString().Replace("#", "")) } });

            stylesPart.Stylesheet.Fills.Count++;
            stylesPart.Stylesheet.Fills.AppendChild(new Fill());

            stylesPart.Stylesheet.Borders.Count++;
            stylesPart.Stylesheet.Borders.AppendChild(new Border());

            stylesPart.Stylesheet.CellStyleFormats.Count++;
            stylesPart.Stylesheet.CellStyleFormats.AppendChild(new CellFormat());

            // i runs from 5 down to 1, so FontId goes from Count-5 to Count-1, and the formats
            // come out in the same order as the fonts added above. With 10 fonts, for example, the
            // new formats use fonts 5, 6, 7, 8 and 9.
            for (int i = 5; i > 0; i--)
            {
                stylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat
                {
                    FormatId = stylesPart.Stylesheet.CellStyleFormats.Count - 1, 
                    BorderId = stylesPart.Stylesheet.Borders.Count - 1,
                    FillId = stylesPart.Stylesheet.Fills.Count - 1,
                    FontId = stylesPart.Stylesheet.Fonts.Count - (uint)i,
                    ApplyFont = true
                });
            }
            // Raised after the loop, so it matches the five formats appended. If existing formats
            // were fewer than Count, the indexes would drift.
            stylesPart.Stylesheet.CellFormats.Count += 5;

            stylesPart.Stylesheet.Save();
            // The return value is the count after the additions, one past the last new index. The
            // five new styles are return-5 (SandyBrown) up to return-1 (Black).
            return stylesPart.Stylesheet.CellFormats.Count;
        }

        /// <summary>
        /// Get a cell from the worksheet
        /// </summary>
        /// <param name="worksheet">Worksheet to search in</param>
        /// <param name="columnName">Column arrived</param>
        /// <param name="row">Row containing the arrived cell</param>
        public static Cell GetCell(Worksheet worksheet, string columnName, Row row)
        {
            if (row == null)
            {
                return null;
            }
            // The column match ignores case. First throws when no cell in the row has that
            // reference, so a missing cell gives an exception, while a missing row gives null.
            return row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName + row.RowIndex, true) == 0).First();
        }

        /// <summary>
        /// Update cell in a worksheet
        /// </summary>
        /// <param name="worksheet">Worksheet to search in</param>
        /// <param name="rowIndex">Row to search, containing the updated cell</param>
        /// <param name="columnName">Column arrived</param>
        /// <param name="text">Updated text</param>
        /// <param name="valueType">Cell type</param>
        public static void UpdateCell(Worksheet worksheet, int rowIndex, string columnName, string text, CellValues valueType)
        {
            Row row = GetRow(worksheet, rowIndex);
            Cell cell = GetCell(worksheet, columnName, row);
            // A null cell, from a missing row, throws here; the row and cell must already exist.
            UpdateCell(cell, text, valueType);
        }

        /// <summary>
        /// Update cell in a worksheet
        /// </summary>
        /// <param name="worksheet">Worksheet to search in</param>
        /// <param name="row">Row to search, containing the updated cell</param>
        /// <param name="columnName">Column arrived</param>
        /// <param name="text">Updated text</param>
        /// <param name="valueType">Cell type</param>
        public static void UpdateCell(Worksheet worksheet, Row row, string columnName, string text, CellValues valueType)
        {
            Cell cell = GetCell(worksheet, columnName, row);
            UpdateCell(cell, text, valueType);
        }

        /// <summary>
        /// Update cell in a worksheet
        /// </summary>
        /// <param name="cell">Cell to update</param>
        /// <param name="text">Updated text</param>
        /// <param name="valueType">Cell type</param>
        public static void UpdateCell(Cell cell, string text, CellValues valueType)
        {
            // Setting CellValue does not remove an existing InlineString child, so a cell made by
            // AddRow keeps that text as well as the new value.
            cell.CellValue = new CellValue(text);
            cell.DataType = new EnumValue<CellValues>(valueType);
        }

        /// <summary>
        /// Merge cells in a row of worksheet
        /// </summary>
        /// <param name="mergeCells">Row of cells to update</param>
        /// <param name="firstColumn">Start column for merging</param>
        /// <param name="firstRow">Start row for merging</param>
        /// <param name="lastColumn">End column for merging</param>
        /// <param name="lastRow">End row for merging</param>
        public static void MergeCells(MergeCells mergeCells, string firstColumn, int firstRow, string lastColumn, int lastRow)
        {
            MergeCell mergeCell;
            for (int i = firstRow; i <= lastRow; i++)
            {
                // Removes earlier merges whose range overlaps the new range's columns in each row
                // of the range.
                foreach (OpenXmlElement elem in mergeCells.ChildElements.Where(x => MergeOverlapsRow(((MergeCell)x).Reference.Value, firstColumn, lastColumn, i)).ToList())
                {
                    mergeCells.RemoveChild(elem);
                }
            }
            // The range is written as "A3:C5", for example; the caller must pass the top-left cell
            // first.
            mergeCell = new MergeCell() { Reference = new StringValue(firstColumn + firstRow + ":" + lastColumn + lastRow) };
            mergeCells.Append(mergeCell);
        }

        private static bool MergeOverlapsRow(string reference, string firstColumn, string lastColumn, int row)
        {
            string[] parts = reference.Split(':');
            string end = parts[parts.Length - 1];
            return ColumnNumber(parts[0]) <= ColumnNumber(lastColumn) && ColumnNumber(end) >= ColumnNumber(firstColumn)
                && RowNumber(parts[0]) <= row && RowNumber(end) >= row;
        }

        private static int ColumnNumber(string cellReference)
        {
            int n = 0;
            foreach (char c in cellReference.ToUpperInvariant())
            {
                if (c >= 'A' && c <= 'Z')
                {
                    n = n * 26 + (c - 'A' + 1);
                }
            }
            return n;
        }

        private static int RowNumber(string cellReference)
        {
            return int.Parse(new string(cellReference.Where(char.IsDigit).ToArray()));
        }
    }
}

/*
 * Checks that AsDataSet reads a workbook into one table per sheet, each named after its sheet,
 * with the header-row option on. makeIndex builds a small .xlsx in memory through write: a zip
 * holding the content types, package relationships, workbook, workbook relationships and one
 * worksheet per sheet. The test reads it with the OpenXml reader and checks the table names and
 * the cells that hold file paths.
 */
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using ExcelDataReader;
using Xunit;

namespace zipVerifier.Tests
{
    public class ProjectIndexTests
    {
        // A ProjectIndex.xlsx with two of its sheets: a title row, a header row, then file rows.
        private static MemoryStream makeIndex()
        {
            // Each entry holds the sheet name, then the cell XML of its three rows as inline
            // strings: the title, the header and one file row.
            string[][] sheets =
            {
                new[] { "CADD Basemaps", "<c t=\"inlineStr\"><is><t>CADD Basemaps</t></is></c>", "<c t=\"inlineStr\"><is><t>File</t></is></c><c t=\"inlineStr\"><is><t>Description</t></is></c>", "<c t=\"inlineStr\"><is><t>\\Basemaps\\base.dgn</t></is></c><c t=\"inlineStr\"><is><t>Base</t></is></c>" },
                new[] { "CADD Sheets", "<c t=\"inlineStr\"><is><t>CADD Sheets</t></is></c>", "<c t=\"inlineStr\"><is><t>Sheet</t></is></c><c t=\"inlineStr\"><is><t>File</t></is></c>", "<c t=\"inlineStr\"><is><t>1</t></is></c><c t=\"inlineStr\"><is><t>\\Sheets\\plan.dgn</t></is></c>" }
            };
            MemoryStream stream = new MemoryStream();
            // The last argument keeps the stream open when the archive is disposed, which writes
            // the zip's central directory, so the stream is complete when it is returned.
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // Sheet i gets sheetId i and relationship rId i, pointing at xl/worksheets/sheet
                // i.xml; these builders collect the entries for workbook.xml and its rels part.
                StringBuilder workbookSheets = new StringBuilder(), rels = new StringBuilder();
                for (int i = 1; i <= sheets.Length; i++)
                {
                    workbookSheets.Append("<sheet name=\"" + sheets[i - 1][0] + "\" sheetId=\"" + i + "\" r:id=\"rId" + i + "\"/>");
                    rels.Append("<Relationship Id=\"rId" + i + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet" + i + ".xml\"/>");
                    write(zip, "xl/worksheets/sheet" + i + ".xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData><row>" + sheets[i - 1][1] + "</row><row>" + sheets[i - 1][2] + "</row><row>" + sheets[i - 1][3] + "</row></sheetData></worksheet>");
                }
                write(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                write(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                write(zip, "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>" + workbookSheets + "</sheets></workbook>");
                write(zip, "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + rels + "</Relationships>");
            }
            // Rewinds the stream so the reader starts at the beginning of the zip.
            stream.Position = 0;
            return stream;
        }

        private static void write(ZipArchive zip, string name, string xml)
        {
            // Disposing the writer flushes the text into the entry and closes the entry's stream.
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(xml);
            }
        }

        [Fact]
        public void IndexSheetsAreReadWithTheirNamesAndHeaderRow()
        {
            // ExcelDataReader needs the code-page encodings registered on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using (MemoryStream stream = makeIndex())
            {
                IExcelDataReader excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);
                var conf = new ExcelDataSetConfiguration
                {
                    ConfigureDataTable = (_) => new ExcelDataTableConfiguration
                    {
                        UseHeaderRow = true
                    }
                };
                // With UseHeaderRow, each sheet's first row, the title, supplies the column names.
                // The header row then becomes Rows[0] and the file row Rows[1].
                DataSet result = excelReader.AsDataSet(conf);

                Assert.Equal(2, result.Tables.Count);
                Assert.Equal("CADD Basemaps", result.Tables[0].TableName);
                Assert.Equal("CADD Sheets", result.Tables[1].TableName);
                // The path sits in column 0 of the basemaps sheet and in column 1 of the sheets
                // sheet, as makeIndex placed it.
                Assert.Equal("\\Basemaps\\base.dgn", result.Tables[0].Rows[1][0].ToString());
                Assert.Equal("\\Sheets\\plan.dgn", result.Tables[1].Rows[1][1].ToString());
            }
        }
    }
}

/*
 * Builds .xlsx files for the tests with NPOI. Write creates one sheet per (name, rows) pair in
 * order, puts row r at sheet row r and column c at cell c, then saves to a fresh temporary path
 * that it returns. TemplatesJson reads templates.json from the test output directory on each
 * access.
 */
using NPOI.XSSF.UserModel;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Tests;

/// <summary>
/// Writes test workbooks in code; an empty text leaves its cell out.
/// </summary>
static class Workbooks
{
    public static string TemplatesJson => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "templates.json"));

    /// <summary>
    /// A new GUID per call keeps each file path distinct.
    /// </summary>
    public static string TempPath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

    public static string Write(params (string Sheet, string[][] Rows)[] sheets)
    {
        var workbook = new XSSFWorkbook();
        foreach (var (name, rows) in sheets)
        {
            var sheet = workbook.CreateSheet(name);
            for (var r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (var c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] != "")
                    {
                        row.CreateCell(c).SetCellValue(rows[r][c]);
                    }
                }
            }
        }

        var path = TempPath();
        using var stream = File.Create(path);
        workbook.Write(stream, false);
        return path;
    }
}

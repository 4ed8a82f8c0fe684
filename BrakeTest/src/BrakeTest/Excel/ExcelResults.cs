/*
 * Writes the results list to an Excel workbook through late-bound COM automation, in two column
 * layouts. SaveBrakeTestResults and SaveCentrelineDeviationResults each pass SaveRows their
 * headings and a function that picks a result's values in the same order. SaveRows opens or
 * creates the workbook, appends a block below the first sheet's used range and saves it. Whether
 * or not that succeeds, it hands every COM object it obtained to releaseObject.
 */
using System;
using System.IO;
using System.Windows;

namespace BrakeTest.Excel
{
    /// <summary>
    /// The Excel versions by the number of their ProgID (Excel.Application.N).
    /// </summary>
    enum ExcelVersions
    {
        /// <summary>
        /// none means no Excel to automate; SaveRows then returns at once.
        /// </summary>
        none = 0,
        Excel97 = 8,
        Excel2000 = 9,
        ExcelXP = 10,
        Excel2003 = 11,
        Excel2007 = 12,
        Excel2010 = 14,
        Excel2013 = 15,
        Excel2016 = 16,
    }

    static partial class Excel
    {
        private static void SaveBrakeTestResults()
        {
            // The six values follow the six headings, column by column.
            SaveRows(new[] { "Trigger speed (km/h)", "Trigger distance (m)", "Corrected distance (m)", "Brake distance (m)", "Average decel (g)", "MFDD (m/s²)" },
                result => new object[] { result.TriggerSpeed_KMH, result.TriggerDistance_M, result.CorrectedDistance_M, result.BrakeDistance_M, result.AverageDeceleration_G, result.MFDD });
        }

        private static void SaveCentrelineDeviationResults()
        {
            SaveRows(new[] { "Trigger speed (km/h)", "End speed (km/h)", "Average speed (km/h)", "Centreline deviation (m)" },
                result => new object[] { result.TriggerSpeed_KMH, result.ClEndSpeed_KMH, result.AverageSpeed_KMH, result.CentreLineDeviation_M });
        }

        /// <summary>
        /// Writes the SaveData fields, the headings and a row per result through Excel automation
        /// below what the first sheet holds. A new file starts from the selected template, if any,
        /// and is saved as .xls (filter 1) or .xlsx.
        /// </summary>
        private static void SaveRows(string[] headings, Func<TestResults, object[]> values)
        {
            if (ExcelVersion == ExcelVersions.none)
                return;
            SaveData saveData = (SaveData)Application.Current.Resources["SaveData"];
            dynamic application = null, workbooks = null, workbook = null, worksheet = null, usedRange = null, rows = null, cells = null;
            try
            {
                // The ProgID comes from the enum's number; for example, Excel2016 gives
                // Excel.Application.16.
                application = Activator.CreateInstance(Type.GetTypeFromProgID(string.Format("Excel.Application.{0}", (int)ExcelVersion)));
                workbooks = application.Workbooks;
                // An existing file is opened and appended to. Otherwise a new workbook starts from
                // the template, or blank, and is saved under the chosen name and format.
                bool exists = File.Exists(saveData.SaveFileFullName);
                if (exists)
                    workbook = workbooks.Open(saveData.SaveFileFullName);
                else if (saveData.SelectedTemplate != null)
                    workbook = workbooks.Add(saveData.SelectedTemplate.FullName);
                else
                    workbook = workbooks.Add();
                worksheet = workbook.Worksheets[1];
                usedRange = worksheet.UsedRange;
                rows = usedRange.Rows;
                // Leaves one blank row under the used range. A range starting at row 1 with 10
                // rows gives row 12, so the fields fill rows 12–16, the headings go in row 17 and
                // the results start at row 18.
                int row = (int)usedRange.Row + (int)rows.Count + 1;
                cells = worksheet.Cells;
                string[] fields = { "Vehicle", "Test name", "Tyre size", "Surface", "Comment" };
                string[] entries = { saveData.Vehicle, saveData.TestName, saveData.TyreSize, saveData.Surface, saveData.Comment };
                // row ends one past the last field, which is where the headings go; each result
                // then moves down a row before it is written.
                for (int i = 0; i < fields.Length; i++, row++)
                {
                    cells[row, 1] = fields[i];
                    cells[row, 2] = entries[i];
                }
                for (int column = 0; column < headings.Length; column++)
                    cells[row, column + 1] = headings[column];
                foreach (TestResults result in (Results)Application.Current.Resources["TheResults"])
                {
                    row++;
                    object[] rowValues = values(result);
                    for (int column = 0; column < rowValues.Length; column++)
                        cells[row, column + 1] = rowValues[column];
                }
                if (exists)
                    workbook.Save();
                else
                    // 56 is the Excel 97-2003 format, 51 the xlsx one.
                    workbook.SaveAs(saveData.SaveFileFullName, saveData.SaveFileFilterindex == 1 ? 56 : 51);
                workbook.Close(false);
                application.Quit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Released in reverse order of acquisition, each only if it was obtained before
                // any failure.
                foreach (object o in new object[] { cells, rows, usedRange, worksheet, workbook, workbooks, application })
                {
                    if (o != null)
                        releaseObject(o);
                }
            }
        }
    }
}

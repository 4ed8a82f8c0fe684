/*
 * Detects which Excel version is registered and hands the saving of results to the brake-test or
 * centreline-deviation exporter, depending on the application mode. Detection runs once, on the
 * first read of ExcelVersion, and the result is cached in a nullable field. The release helper
 * frees Excel interop objects through Marshal.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Melmevo.Core;
using System.Runtime.InteropServices.ComTypes;
using Melmevo.DataSource;

namespace BrakeTest.Excel
{
    static partial class Excel
    {
        /// <summary>
        /// Null means not probed yet; after the first probe it holds a value even when no Excel was
        /// found.
        /// </summary>
        static ExcelVersions? excelVersion;
        public static ExcelVersions ExcelVersion
        {
            get
            {
                if (!excelVersion.HasValue)
                {
                    GetExcelVersion();
                }
                return excelVersion.Value;
            }
            private set
            {
                excelVersion = value;
            }
        }

        private static void GetExcelVersion()
        {
            // Set to none first so that a failed search or an exception still leaves a cached
            // value, and later reads do not probe again.
            ExcelVersion = ExcelVersions.none;
            try
            {
                Type excelType = null;
                // Searches downward from ProgID Excel.Application.16, so the newest version in
                // that range that is registered wins.
                short count = 16;
                // Stops at the first registered ProgID; if none from 16 down to 1 is registered,
                // count reaches 0 and the version stays none.
                while (excelType == null && count > 0)
                {
                    excelType = Type.GetTypeFromProgID(string.Format("Excel.Application.{0}", count));
                    if (excelType == null)
                    {
                        count--;
                    }
                    else
                    {
                        try
                        {
                            ExcelVersion = (ExcelVersions)count;
                        }
                        catch
                        {
                            excelType = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SaveResults()
        {
            if (((ApplicationSettings)Application.Current.Resources["AppSettings"]).Mode == Mode.BrakeTest)
            {
                SaveBrakeTestResults();
            }
            else
            {
                SaveCentrelineDeviationResults();
            }
        }

        private static void releaseObject(object o)
        {
            try
            {
                Marshal.ReleaseComObject(o);
                o = null;
            }
            catch (Exception ex)
            {
                o = null;
                MessageBox.Show((string)Application.Current.Resources["Exception occured while releasing object"] + " " + ex.ToString());
            }
            finally
            {
                // Runs in finally, so a garbage collection happens whether or not the release
                // succeeded.
                GC.Collect();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Phoneword.Models;

namespace Phoneword.Data
{
    /// <summary>
    /// Plot points kept as text files in the local application data folder, one point a line as
    /// ManualPlot.ToStringSaving writes it: time, temperature (°C), rpm, dial, separated by spaces.
    /// </summary>
    public static class PlotDataInterface
    {
        static string FilePath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
        }

        /// <summary>
        /// Writes the points to a file named after the test's type and date and keeps that name in
        /// testData.PlotDataFile. Null points give an empty file.
        /// </summary>
        public static void SavePlotToFile(TestData testData, List<ManualPlot> points)
        {
            string fileName = "Plot" + testData.TestType + "_" + testData.CurrentDate.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".txt";
            SavePlotToFileName(points, fileName);
            testData.PlotDataFile = fileName;
        }

        public static void SavePlotToFileName(List<ManualPlot> points, string fileName)
        {
            File.WriteAllLines(FilePath(fileName), (points ?? new List<ManualPlot>()).Select(p => p.ToStringSaving()));
        }

        public static List<ManualPlot> GetPlotFromFile(TestData testData)
        {
            return GetPlotFromFile(testData.PlotDataFile);
        }

        /// <summary>
        /// Null when there is no such file. Lines that are not four numbers are skipped.
        /// </summary>
        public static List<ManualPlot> GetPlotFromFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(FilePath(fileName)))
            {
                return null;
            }
            List<ManualPlot> points = new List<ManualPlot>();
            foreach (string line in File.ReadAllLines(FilePath(fileName)))
            {
                string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double time, temp, rpm, dial;
                if (fields.Length == 4 && double.TryParse(fields[0], out time) && double.TryParse(fields[1], out temp)
                    && double.TryParse(fields[2], out rpm) && double.TryParse(fields[3], out dial))
                {
                    points.Add(new ManualPlot(time, rpm, dial, temp));
                }
            }
            return points;
        }

        /// <summary>
        /// Removes the test's plot file, if any, and clears its name from testData.
        /// </summary>
        public static void DeletePlot(TestData testData)
        {
            if (!string.IsNullOrEmpty(testData.PlotDataFile))
            {
                File.Delete(FilePath(testData.PlotDataFile));
            }
            testData.PlotDataFile = null;
        }
    }
}

/*
 * Runs the built Pdf2Text program end to end. Each test writes a PDF with PdfPig's writer into its
 * own temporary folder, runs the executable on "REPORT.PDF,<type>", and checks both what it
 * printed and the REPORT.TXT index it leaves beside the PDF. xUnit makes a new instance for each
 * test, so each test gets a fresh folder, which Dispose removes. Account reports index an account
 * to a range of pages, while certificates give one line for each page.
 */
using System;
using System.Diagnostics;
using System.IO;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Pdf2Text.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Made by the field initializer, so the folder exists before any test body runs.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("pdf2text").FullName;

        public void Dispose()
        {
            // Recursive, so REPORT.PDF and any REPORT.TXT go with the folder.
            Directory.Delete(folder, true);
        }

        // Writes REPORT.PDF with one page for each array of lines, top to bottom;
        // a '|' in a line splits it into pieces of text drawn apart on the same line.
        private void MakePdf(params string[][] pages)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (string[] lines in pages)
            {
                var page = builder.AddPage(595, 842);
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] pieces = lines[i].Split('|');
                    for (int j = 0; j < pieces.Length; j++)
                    {
                        // Line i sits 20 points lower than the one before it, e.g. y 760 for i =
                        // 2, and pieces start at x 40, 290, 540. The 250-point gap is far wider
                        // than a sixth of the 10-point size, so the extractor puts a space between
                        // the pieces.
                        page.AddText(pieces[j], 10, new PdfPoint(40 + 250 * j, 800 - 20 * i), font);
                    }
                }
            }
            File.WriteAllBytes(Path.Combine(folder, "REPORT.PDF"), builder.Build());
        }

        // Runs the built Pdf2Text.exe under Mono in the PDF's folder and returns what it printed.
        private string Run(string argument)
        {
            // The parent of the test output folder is named for the build configuration, e.g.
            // Debug, and the program is looked up under the same one.
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            // Five levels up from tests/Pdf2Text.Tests/bin/<configuration>/<framework>/ is the
            // repository root.
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
                "../../../../../src/Pdf2Text/bin", configuration, "net48/Pdf2Text.exe"));
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + argument)
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string Index()
        {
            return File.ReadAllText(Path.Combine(folder, "REPORT.TXT"));
        }

        [Fact]
        public void AccountBalanceReportIndexesPagesByAccount()
        {
            MakePdf(
                new[] { "Central Depository Company of Pakistan Limited", "Account Balance Report",
                    "Account Number :|1001 ALI KHAN", "HBL 500" },
                new[] { "Account Number :|1001 ALI KHAN", "OGDC 20" },
                new[] { "Account Number :|2002 SARA AHMED", "PSO 7" },
                new[] { "Account Number :|3003 BILAL SHAH", "LUCK 9" });

            Assert.Contains("CDC Balance file", Run("REPORT.PDF,BAL"));
            // Account 1001 spans pages 1-2 because page 2 repeats it. Lines are joined by '\n'
            // with none after the last.
            Assert.Equal("1001,1-2\n2002,3-3\n3003,4-4", Index());
        }

        [Fact]
        public void PostedAccountReportIndexesPagesByAccount()
        {
            MakePdf(
                new[] { "Central Depository Company of Pakistan Limited", "Posted Account Report", "Account Number", ": 1001" },
                new[] { "Account Number", ": 2002" },
                new[] { "Account Number", ": 2002" });

            Assert.Contains("CDC Setup Report", Run("REPORT.PDF,SETUP"));
            // The same account on two pages in a row gives one range, 2-3.
            Assert.Equal("1001,1-1\n2002,2-3", Index());
        }

        [Fact]
        public void CapitalGainsCertificateGivesALineForEachPage()
        {
            MakePdf(
                new[] { "Annual Certificate of Capital Gains", "S.No. 1", "UIN/CNIC/NTN/", "Name",
                    "4210112345671|ALI KHAN", "Address", "Period 01/07/2019 30/06/2020" },
                new[] { "S.No. 2", "UIN/CNIC/NTN/", "Name", "3520298765432|SARA AHMED", "Address",
                    "Period 01/07/2020 30/06/2021" });

            Assert.Contains("Annual Certificate of Capital Gains", Run("REPORT.PDF,CGT"));
            // Unlike the account indexes, every line here ends with '\n'. The two numbers after
            // the identifier match both the S.No. and the page in this data.
            Assert.Equal("4210112345671,1,1,From: 01/07/2019To:  30/06/2020\n"
                + "3520298765432,2,2,From: 01/07/2020To:  30/06/2021\n", Index());
        }

        [Fact]
        public void CapitalGainLossReportGivesALineForEachPage()
        {
            MakePdf(
                new[] { "National Clearing Company of Pakistan Limited.", "Annual Capital Gain Loss Report",
                    "UIN/CNIC/NTN/Company Registration Number: 4210112345671", "3.  Period:", "01-Jul-2019 to 30-Jun-2020" },
                new[] { "UIN/CNIC/NTN/Company Registration Number: 3520298765432", "3.  Period:", "01-Jul-2020 to 30-Jun-2021" });

            Assert.Contains("Capital Gain Loss Report", Run("REPORT.PDF,cgtrept"));
            Assert.Equal("4210112345671,1,01-Jul-2019 to 30-Jun-2020\n"
                + "3520298765432,2,01-Jul-2020 to 30-Jun-2021\n", Index());
        }

        [Fact]
        public void UnknownOrMissingReportsWriteNoIndex()
        {
            // Runs before any PDF has been written.
            Assert.Contains("File not found", Run("REPORT.PDF,BAL"));

            MakePdf(new[] { "Monthly Statement", "Account Number :|1001 ALI KHAN" });
            Assert.Contains("Invalid file", Run("REPORT.PDF,BAL"));

            MakePdf(new[] { "Annual Capital Gain Loss Report", "3.  Period:", "01-Jul-2019 to 30-Jun-2020" });
            // An unknown report type prints no report heading.
            Assert.DoesNotContain("Capital Gain Loss Report", Run("REPORT.PDF,OTHER"));

            // None of the three failed runs wrote an index.
            Assert.False(File.Exists(Path.Combine(folder, "REPORT.TXT")));
        }
    }
}

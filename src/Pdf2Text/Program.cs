/*
 * Converts one PDF report into a small comma-separated text file beside it, using iTextSharp to
 * pull the text from each page. Main splits the command line into a file name and an identifier,
 * both kept in static fields. identify then reads page 1 to pick the report kind, and the matching
 * reader method walks every page and writes rows that refer to page numbers. The balance and setup
 * readers share static fields that track the current account and where its run of pages began.
 * Those fields are never reset, so it matters that Main runs at most one reader per process.
 */
using System;
using System.Text;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using System.Threading;

namespace Pdf2Text
{
    class Program
    {
        /// <summary>
        /// Account number found on the current page by the balance reader; it also goes into that
        /// reader's closing row.
        /// </summary>
        private static string AccountNumber = " ";
        /// <summary>
        /// Account of the run being tracked; it starts as a single space so the first number found
        /// always counts as a change.
        /// </summary>
        private static string AccountNumberPrv = " ";

        /// <summary>
        /// First page of the current account run; it is set whenever the account changes and
        /// becomes the start of the "start-end" range.
        /// </summary>
        private static int startpage = 0;
        /// <summary>
        /// Upper-cased input path; readers derive the output path by replacing ".PDF" with ".TXT",
        /// e.g. "C:\IN\R.PDF" becomes "C:\IN\R.TXT", which matches only because Main upper-cases
        /// the arguments.
        /// </summary>
        private static string fileName = "";
        /// <summary>
        /// Second comma-separated argument; only the value "CGTREPT" is checked, and it gates the
        /// gain/loss reader.
        /// </summary>
        private static string identifier = "";

        static void Main(string[] args)
        {
            // Exceptions thrown here or inside the readers are printed by the catch below instead
            // of ending the process with an error.
            try
            {
                Console.WriteLine("Processing file");
                int width = Console.WindowWidth;
                int height = Console.WindowHeight;
                Console.SetWindowSize(50, 18);
                string paramList = "";
                // Arguments are joined with spaces and upper-cased before splitting on commas,
                // e.g. args ["my", "file.pdf,", "cgtrept"] give "MY FILE.PDF, CGTREPT", so
                // fileName is "MY FILE.PDF" and identifier is "CGTREPT".
                for (int i = 0; i < args.Length; i++)
                {
                    paramList = paramList + " " + args[i].ToUpper();
                }
                paramList = paramList.Trim();
                string[] paramTokens = paramList.Split(',');
                fileName = paramTokens[0].Trim();
                // With no comma there is no second token, so this index throws and the catch
                // prints the exception.
                identifier = paramTokens[1].Trim(); 

                if (File.Exists(fileName))
                {
                    Console.WriteLine(fileName);
                    Console.WriteLine();
                    PdfReader reader = new PdfReader(fileName);
                    // identify reads only page 1; the same reader is then handed to one reader
                    // method, which closes it.
                    int reportKind = identify(reader);
                    Thread.Sleep(800);
                    // identify returns a single value, so at most one branch runs; kind 4 without
                    // identifier "CGTREPT" matches no branch and only prints a blank line.
                    if (reportKind == 1)
                    {
                        Console.WriteLine("CDC Balance file");
                        ReadPdfAccountBalance(reader);
                    }
                    if (reportKind == 2)
                    {
                        Console.WriteLine("CDC Setup Report");
                        ReadPdfSetupReport(reader);
                    }
                    if (reportKind == 3)
                    {
                        Console.WriteLine("Annual Certificate of Capital Gains");
                        ReadPdfCGTCert(reader);
                    }
                    if ((reportKind == 4) && (identifier == "CGTREPT"))
                    {
                        Console.WriteLine("Capital Gain Loss Report");
                        ReadPdfCGTGainLossReport(reader);
                    }
                    if (reportKind == -1)
                    { 
                        Console.WriteLine("Invalid file");
                        Thread.Sleep(1500);
                    }
                    Console.WriteLine();
                    Thread.Sleep(1500);
                }
                else
                {
                    Console.WriteLine("File not found");
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(" " + e.ToString());

            }
        }

        public static void ReadPdfAccountBalance(PdfReader pdfReader)
        {
            int pageCount = 0;
            StringBuilder sb = new StringBuilder();
            // Opening the writer creates or truncates the .TXT file before the existence check
            // below, and it stays open until Close at the end.
            TextWriter wr = new StreamWriter(fileName.Replace(".PDF", ".TXT"));

            if (File.Exists(fileName))
            {
                pageCount = 1;
                while (pageCount <= pdfReader.NumberOfPages)
                {
                    ITextExtractionStrategy strategy = new LocationTextExtractionStrategy();
                    string thePage = PdfTextExtractor.GetTextFromPage(pdfReader, pageCount, strategy);
                    // Round-trips the text through Encoding.Default: encoding to Default bytes,
                    // converting those to UTF-8 and decoding them again means characters that
                    // Default cannot encode do not come through unchanged.
                    thePage = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(thePage)));
                    sb.Append(thePage);
                    // LocationTextExtractionStrategy orders text by position and separates lines
                    // with '\n', so each element is one visual line.
                    string[] theLines = thePage.Split('\n');

                    for (int i = 0; i < theLines.Length; i++)
                    {
                        if (theLines[i].Contains("Account Number :"))
                        {
                            // The number is the text after the label up to the first space, e.g.
                            // "Account Number : 12345 NAME" gives "12345"; if no space remains,
                            // IndexOf returns -1 and Substring throws.
                            string cdcAC = theLines[i].Replace("Account Number :", "").Trim();
                            int spaceLocation = cdcAC.IndexOf(" ");
                            AccountNumber = cdcAC.Substring(0, spaceLocation);
                            // When the account changes, the pages from startpage to pageCount-1
                            // are written for the previous account. For example, account A on
                            // pages 1-2 and B on page 3 writes "A,1-2" while reading page 3 and
                            // "B,3-3" after the loop. On page 1 nothing is written because no run
                            // has ended yet.
                            if (AccountNumberPrv != AccountNumber)
                            {
                                if (pageCount != 1)
                                {
                                    Console.Write("");
                                    wr.WriteLine("{0},{1}-{2}", AccountNumberPrv, startpage, pageCount - 1);
                                    Console.Write("Reading Account Number {0}", AccountNumberPrv);
                                }
                                startpage = pageCount;
                            }
                            AccountNumberPrv = AccountNumber;
                        }
                    }
                    pageCount++;
                }
                // The PdfReader passed in is closed here, so the caller cannot use it after this
                // method returns.
                pdfReader.Close();
                wr.Flush();
                // After the loop pageCount is NumberOfPages+1, so pageCount-1 is the last page.
                // This closing row has no newline and reaches the file on Close, not on the Flush
                // above.
                wr.Write("{0},{1}-{2}", AccountNumber, startpage, pageCount - 1);
                Console.Write("");
                Console.WriteLine("Reading Account Number {0}", AccountNumberPrv);
                Console.WriteLine();
            }
            else
            {
                Console.Write("no file");
            }
            // Closing the writer flushes the closing row and releases the .TXT file.
            wr.Close();

        }

        public static void ReadPdfSetupReport(PdfReader pdfReader)
        {
            int pageCount = 0;
            StringBuilder sb = new StringBuilder();
            TextWriter wr = new StreamWriter(fileName.Replace(".PDF", ".TXT"));

            if (File.Exists(fileName))
            {
                pageCount = 1;
                while (pageCount <= pdfReader.NumberOfPages)
                {
                    ITextExtractionStrategy strategy = new LocationTextExtractionStrategy();
                    string thePage = PdfTextExtractor.GetTextFromPage(pdfReader, pageCount, strategy);
                    thePage = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(thePage)));

                    sb.Append(thePage);
                    string[] theLines = thePage.Split('\n');

                    for (int i = 0; i < theLines.Length; i++)
                    {
                        // Here the label and the number sit on separate lines; the number is the
                        // next line with colons removed, e.g. ": 12345" gives "12345". A label on
                        // the page's last line makes theLines[i + 1] throw.
                        if (theLines[i].Contains("Account Number"))
                        {
                            string cdcAC = theLines[i + 1].Replace(":", "").Trim();
                            // Same run logic as the balance reader, but the closing row uses
                            // AccountNumberPrv, which after the loop holds the last account found.
                            if (AccountNumberPrv != cdcAC)
                            {
                                if (pageCount != 1)
                                {
                                    Console.Write("");
                                    wr.WriteLine("{0},{1}-{2}", AccountNumberPrv, startpage, pageCount - 1);
                                    Console.Write("Reading Account Number {0}", AccountNumberPrv);
                                }
                                startpage = pageCount;
                            }
                            AccountNumberPrv = cdcAC;
                        }
                    }
                    pageCount++;
                }
                pdfReader.Close();
                wr.Flush();
                wr.Write("{0},{1}-{2}", AccountNumberPrv, startpage, pageCount - 1);
                Console.Write("");
                Console.WriteLine("Reading Account Number {0}", AccountNumberPrv);
                Console.WriteLine();
            }
            else
            {
                Console.Write("no file");
            }
            wr.Close();

        }

        public static void ReadPdfCGTCert(PdfReader pdfReader)
        {
            int pageCount = 0;
            StringBuilder sb = new StringBuilder();
            TextWriter wr = new StreamWriter(fileName.Replace(".PDF", ".TXT"));

            if (File.Exists(fileName))
            {
                pageCount = 1;
                while (pageCount <= pdfReader.NumberOfPages)
                {
                    ITextExtractionStrategy strategy = new LocationTextExtractionStrategy();
                    string thePage = PdfTextExtractor.GetTextFromPage(pdfReader, pageCount, strategy);
                    thePage = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(thePage)));

                    sb.Append(thePage);
                    string[] theLines = thePage.Split('\n');
                    // These fields are reset for every page, so each page writes one row and a
                    // page without the labels writes empty fields.
                    string rowno = "";
                    string cnic = "";
                    string period = "";
                    for (int i = 0; i < theLines.Length; i++)
                    {
                        if (theLines[i].Contains("S.No."))
                        {
                            // The row number is the line with "S.No. " removed, so any other text
                            // on that line stays in it.
                            rowno = theLines[i].Replace("S.No. ", "");
                        }
                        if (theLines[i].Contains("UIN/CNIC/NTN/"))
                        {
                            // The identifier value sits two lines below its label; only its first
                            // space-separated token is kept.
                            cnic = theLines[i + 2].Trim();
                            if (cnic.Contains(" "))
                            {
                                cnic = cnic.Split(' ')[0];
                            }
                            // The period sits four lines below the label, and "To: " is inserted
                            // at its midpoint, which assumes both halves are the same length. For
                            // example, "AB, CD" (length 6) gives "AB," + "To: " + " CD", and with
                            // commas removed the result is "From: ABTo:  CD".
                            string periodText = theLines[i + 4].Replace("Period ", "").Trim();
                            period = "From: " + periodText.Insert((periodText.Length / 2), "To: ").Replace(",", "");
                        }

                    }
                    // Row layout: identifier, row number, page number, period; the period had its
                    // commas removed so that it stays one field.
                    wr.WriteLine("{0},{1},{2},{3}", cnic,rowno, pageCount, period);
                    Console.Write("");
                    Console.Write("Reading S.No. {0}", rowno);
                    pageCount++;
                }
                pdfReader.Close();
                wr.Flush();

            }
            else
            {
                Console.Write("no file");
            }
            wr.Close();

        }

        public static void ReadPdfCGTGainLossReport(PdfReader pdfReader)
        {
            int pageCount = 0;
            StringBuilder sb = new StringBuilder();
            TextWriter wr = new StreamWriter(fileName.Replace(".PDF", ".TXT"));

            if (File.Exists(fileName))
            {
                pageCount = 1;
                while (pageCount <= pdfReader.NumberOfPages)
                {
                    ITextExtractionStrategy strategy = new LocationTextExtractionStrategy();
                    string thePage = PdfTextExtractor.GetTextFromPage(pdfReader, pageCount, strategy);
                    thePage = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(thePage)));

                    sb.Append(thePage);
                    string[] theLines = thePage.Split('\n');
                    string rowno = "";
                    string uin = "";
                    string period = "";
                    for (int i = 0; i < theLines.Length; i++)
                    {
                        if (theLines[i].Contains("S.No."))
                        {
                            rowno = theLines[i].Replace("S.No. ", "");
                        }                      
                        // The value is whatever follows the first colon on the label line itself,
                        // trimmed.
                        if (theLines[i].Contains("UIN/CNIC/NTN/Company Registration Number:"))
                        {
                            uin = theLines[i].Substring(theLines[i].IndexOf(":") + 1).Trim();
                        }
                        // The period is the whole next line, trimmed, with no reformatting.
                        if (theLines[i].Contains("3.  Period:"))
                        {
                            period = theLines[i + 1].Trim();
                        }

                    }
                    // Row layout: uin, page number, period.
                    wr.WriteLine("{0},{1},{2}", uin, pageCount, period);
                    Console.Write("");
                    Console.Write("Reading UIN {0}", uin);
                    pageCount++;
                }
                pdfReader.Close();
                wr.Flush();

            }
            else
            {
                Console.Write("no file");
            }
            wr.Close();

        }

        /// <summary>
        /// Returns 1 for a balance report, 2 for a setup report, 3 for a certificate, 4 for a
        /// gain/loss report, or -1 when page 1 matches none of the titles.
        /// </summary>
        private static int identify(PdfReader pdfReader)
        {
            int reportKind = -1;
            ITextExtractionStrategy strategy = new LocationTextExtractionStrategy();
            string thePage = PdfTextExtractor.GetTextFromPage(pdfReader, 1, strategy);
            thePage = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(thePage)));

            string[] theLines = thePage.Split('\n');
            for (int i = 0; i < theLines.Length; i++)
            {
                // The depository heading line is followed by the report title, and the title on
                // that next line picks kind 1 or 2; a later match in the loop overrides an earlier
                // one.
                if (theLines[i].Contains("Central Depository Company of Pakistan Limited"))
                {
                    if (theLines[i + 1].Contains("Account Balance Report"))
                    {
                        reportKind = 1;
                    }
                    if (theLines[i + 1].Contains("Posted Account Report"))
                    {
                        reportKind = 2;
                    }
                }
            }

            // The other kinds are recognised from the first lines of page 1 only. These checks run
            // after the loop, so they override kinds 1 and 2, and kind 4 overrides kind 3.
            if (theLines[0].Contains("Annual Certificate of Capital Gains"))
            {
                reportKind = 3;
            }
            // The && operator short-circuits, so theLines[1] is read only when the first line
            // holds the clearing-company heading.
            if ((theLines[0].Contains("National Clearing Company of Pakistan Limited.")) && (theLines[1].Contains("Annual Capital Gain Loss Report")))
            {
                reportKind = 4;
            }
            // This also accepts a report whose first line is the title itself, with no heading
            // above it.
            if (theLines[0].Contains("Annual Capital Gain Loss Report"))
            {
                reportKind = 4;
            }
            return reportKind;
        }
    }
}

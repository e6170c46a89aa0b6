// Stand-in for iTextSharp 5's text extraction (iTextSharp.text.pdf.parser), on PdfPig's letters.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;
using UglyToad.PdfPig.Content;

namespace iTextSharp.text.pdf.parser
{
    public interface ITextExtractionStrategy
    {
        /// <summary>
        /// Unlike iTextSharp, where a strategy collects text through render callbacks and
        /// GetResultantText takes no argument, this one reads a whole page.
        /// </summary>
        string GetResultantText(Page page);
    }

    public class LocationTextExtractionStrategy : ITextExtractionStrategy
    {
        // The page's text by position: a line for each baseline, top to bottom, each read left to right.
        public string GetResultantText(Page page)
        {
            var lines = new List<List<Letter>>();
            foreach (Letter letter in page.Letters.OrderByDescending(l => l.StartBaseLine.Y))
            {
                if (lines.Count == 0 || lines[lines.Count - 1][0].StartBaseLine.Y - letter.StartBaseLine.Y > 0.5)
                {
                    lines.Add(new List<Letter>());
                }
                lines[lines.Count - 1].Add(letter);
            }

            var text = new StringBuilder();
            foreach (List<Letter> line in lines)
            {
                if (text.Length > 0)
                {
                    text.Append('\n');
                }
                Letter previous = null;
                foreach (Letter letter in line.OrderBy(l => l.StartBaseLine.X))
                {
                    // Pieces of text that stand apart with no space drawn between them get one.
                    if (previous != null && previous.Value != " " && letter.Value != " "
                        && letter.StartBaseLine.X - previous.EndBaseLine.X > previous.PointSize / 6)
                    {
                        text.Append(' ');
                    }
                    text.Append(letter.Value);
                    previous = letter;
                }
            }
            return text.ToString();
        }
    }

    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber, ITextExtractionStrategy strategy)
        {
            return strategy.GetResultantText(reader.Document.GetPage(pageNumber));
        }
    }
}

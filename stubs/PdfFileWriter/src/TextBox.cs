// Stand-in for PdfFileWriter's TextBox (see PdfFileWriter.csproj): text runs broken into lines of at most BoxWidth.
// A line breaks after its last space when the line is at least LineBreakFactor full, else inside the word; a new
// line character ends a paragraph.
using System.Collections.Generic;
using System.Drawing;

namespace PdfFileWriter
{
    public class TextBox
    {
        public double BoxWidth { get; private set; }
        public double FirstLineIndent { get; private set; }
        public double LineBreakFactor { get; private set; }
        private readonly List<TextBoxSegment> Runs = new List<TextBoxSegment>();
        private List<TextBoxLine> Layout;

        public TextBox(double BoxWidth, double FirstLineIndent = 0.0, double LineBreakFactor = 0.5)
        {
            this.BoxWidth = BoxWidth;
            this.FirstLineIndent = FirstLineIndent;
            this.LineBreakFactor = LineBreakFactor;
        }

        public void AddText(PdfFont Font, double FontSize, string Text)
        {
            AddText(Font, FontSize, DrawStyle.Normal, Color.Black, Text);
        }

        public void AddText(PdfFont Font, double FontSize, Color FontColor, string Text)
        {
            AddText(Font, FontSize, DrawStyle.Normal, FontColor, Text);
        }

        /// <summary>
        /// The DrawStyle argument is dropped here, so every run draws plain, unlike PdfFileWriter,
        /// whose TextBox keeps the style with the run for underline, strikeout and the like.
        /// </summary>
        public void AddText(PdfFont Font, double FontSize, DrawStyle DrawStyle, Color FontColor, string Text)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                Runs.Add(new TextBoxSegment(Font, FontSize, FontColor, Text));
                Layout = null;
            }
        }

        internal double FirstLineIndentOf(int LineNumber)
        {
            return LineNumber == 0 ? FirstLineIndent : 0;
        }

        internal List<TextBoxLine> Lines
        {
            get
            {
                if (Layout == null)
                {
                    Layout = Break();
                }
                return Layout;
            }
        }

        private List<TextBoxLine> Break()
        {
            var lines = new List<TextBoxLine>();
            // characters of the line being filled: the run each comes from and its width
            var chars = new List<KeyValuePair<TextBoxSegment, string>>();
            var widths = new List<double>();
            double width = 0;
            int breakAt = -1;
            foreach (TextBoxSegment run in Runs)
            {
                for (int i = 0; i < run.Text.Length; i++)
                {
                    char c = run.Text[i];
                    if (c == '\r')
                    {
                        continue;
                    }
                    if (c == '\n')
                    {
                        lines.Add(TextBoxLine.Create(chars, widths, chars.Count, true, run));
                        chars.Clear(); widths.Clear(); width = 0; breakAt = -1;
                        continue;
                    }
                    double w = run.Font.CharWidth(run.FontSize, c);
                    double limit = BoxWidth - FirstLineIndentOf(lines.Count);
                    if (width + w > limit + 1e-6 && chars.Count > 0 && c != ' ')
                    {
                        int cut = breakAt > 0 && Sum(widths, breakAt) >= LineBreakFactor * limit ? breakAt : chars.Count;
                        lines.Add(TextBoxLine.Create(chars, widths, cut, false, run));
                        chars.RemoveRange(0, cut); widths.RemoveRange(0, cut);
                        width = Sum(widths, widths.Count);
                        breakAt = -1;
                    }
                    chars.Add(new KeyValuePair<TextBoxSegment, string>(run, c.ToString()));
                    widths.Add(w);
                    width += w;
                    if (c == ' ')
                    {
                        breakAt = chars.Count;
                    }
                }
            }
            if (chars.Count > 0 || lines.Count == 0)
            {
                lines.Add(TextBoxLine.Create(chars, widths, chars.Count, true, Runs.Count > 0 ? Runs[Runs.Count - 1] : null));
            }
            return lines;
        }

        private static double Sum(List<double> Widths, int Count)
        {
            double sum = 0;
            for (int i = 0; i < Count; i++)
            {
                sum += Widths[i];
            }
            return sum;
        }
    }
}

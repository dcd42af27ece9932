// Part of the PdfFileWriter stand-in (see PdfFileWriter.csproj): one broken line of a TextBox, as runs, with the
// height of its tallest font.
using System;
using System.Collections.Generic;
using System.Text;

namespace PdfFileWriter
{
    internal class TextBoxLine
    {
        internal List<TextBoxSegment> Segments { get; } = new List<TextBoxSegment>();
        internal double Width { get; private set; }
        internal double Ascent { get; private set; }
        internal double LineSpacing { get; private set; }
        internal bool EndOfParagraph { get; private set; }

        /// <summary>A line of the first Count characters; trailing spaces are not drawn.</summary>
        internal static TextBoxLine Create(List<KeyValuePair<TextBoxSegment, string>> Chars, List<double> Widths, int Count, bool EndOfParagraph, TextBoxSegment Fallback)
        {
            var line = new TextBoxLine { EndOfParagraph = EndOfParagraph };
            while (Count > 0 && Chars[Count - 1].Value == " ")
            {
                Count--;
            }
            TextBoxSegment run = null;
            var text = new StringBuilder();
            double width = 0;
            for (int i = 0; i <= Count; i++)
            {
                if (i == Count || Chars[i].Key != run)
                {
                    if (run != null)
                    {
                        line.Add(run, text.ToString(), width);
                    }
                    if (i == Count)
                    {
                        break;
                    }
                    run = Chars[i].Key;
                    text.Clear();
                    width = 0;
                }
                text.Append(Chars[i].Value);
                width += Widths[i];
            }
            if (line.Segments.Count == 0 && Fallback != null)
            {
                // an empty line keeps the height of the text around it
                line.Add(Fallback, "", 0);
            }
            return line;
        }

        private void Add(TextBoxSegment Run, string Text, double Width)
        {
            Segments.Add(new TextBoxSegment(Run.Font, Run.FontSize, Run.Color, Text) { Width = Width });
            this.Width += Width;
            Ascent = Math.Max(Ascent, Run.Font.Ascent(Run.FontSize));
            LineSpacing = Math.Max(LineSpacing, Run.Font.LineSpacing(Run.FontSize));
        }
    }
}

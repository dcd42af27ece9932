/*
 * Keeps one cell's grid position, span, text and style, and copies each value onto the hosted
 * element when there is one. Position and span are written as Grid attached properties on any
 * FrameworkElement, while text, read-only state and style reach the element only when it is an
 * RCellCtrl. Assigning Content pushes position and span, but not style, read-only state or text,
 * so those set before the content is attached stay only in the fields until their setters run
 * again. Reading Value pulls the current text back from the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FI.FIC.Export
{
    /// <summary>
    /// Model of one cell in a WPF Grid. Setters forward each value to the hosted content when it is
    /// present.
    /// </summary>
    public class RUserGridCell
    {
        /// <summary>
        /// Initializes a new instance of the RUserGridCell class.
        /// </summary>
        public RUserGridCell()
        {
        }

        /// <summary>
        /// The element placed in the Grid. Only an RCellCtrl gets text and style forwarding; any
        /// other element gets just the row, column and span properties.
        /// </summary>
        private FrameworkElement _Content;
        public FrameworkElement Content
        {
            get { return _Content; }
            // Replacing or clearing Content leaves the previous element and its attached
            // properties as they were.
            set
            {
                _Content = value;
                // The stored value is kept even while there is no content, and it is applied when
                // content is set later.
                if (Content != null)
                {
                    // When content is attached, negative indexes are clamped to 0. The RowIndex
                    // and ColumnIndex setters below pass values through unclamped.
                    Content.SetValue(Grid.RowProperty, _RowIndex >= 0 ? _RowIndex : 0);
                    Content.SetValue(Grid.ColumnProperty, _ColumnIndex >= 0 ? _ColumnIndex : 0);
                    // Spans are passed on as stored, with no clamping; they start at 1.
                    Content.SetValue(Grid.RowSpanProperty, _RowSpan);
                    Content.SetValue(Grid.ColumnSpanProperty, _ColumnSpan);
                }
            }
        }

        private bool _IsFormula;
        /// <summary>
        /// A plain flag: this class neither forwards it to the content nor reads it.
        /// </summary>
        public bool IsFormula
        {
            get { return _IsFormula; }
            set { _IsFormula = value; }
        }
  
        /// <summary>
        /// Starts empty, so a cell with no text control returns "" rather than null.
        /// </summary>
        private string _Value = string.Empty;
        public string Value
        {
            get
            {
                // When the content is a control whose inner control is a TextBlock or TextBox, its
                // current text wins over the stored value and replaces it.
                RCellCtrl Control = _Content as RCellCtrl;
                // If the content is not an RCellCtrl, or its inner control is neither a TextBlock
                // nor a TextBox, the getter returns the stored field unchanged.
                if (Control != null)
                {
                    if (Control.ContentCtrl is TextBlock)
                    {
                        // Reading has a side effect: the field is overwritten with the control's
                        // text, so if Content is later replaced, Value still returns the last text
                        // read.
                        _Value = (Control.ContentCtrl as TextBlock).Text;
                    }
                    else if(Control.ContentCtrl is TextBox)
                    {
                        _Value = (Control.ContentCtrl as TextBox).Text;
                    }
                }
                return _Value;
            }
            set
            {
                // Null becomes an empty string, so Value never returns null from the stored field.
                _Value = value ?? string.Empty;
                // The control receives the normalized text, so assigning null leaves an empty
                // TextBox or TextBlock rather than a null Text.
                RCellCtrl Control = _Content as RCellCtrl;
                if (Control != null)
                {
                    if (Control.ContentCtrl is TextBlock)
                    {
                        (Control.ContentCtrl as TextBlock).Text = _Value;
                    }
                    else if(Control.ContentCtrl is TextBox)
                    {
                        (Control.ContentCtrl as TextBox).Text = _Value;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to 0 along with ColumnIndex, so content attached to a new cell lands in the
        /// top-left Grid cell.
        /// </summary>
        private int _RowIndex;
        public int RowIndex
        {
            get { return _RowIndex; }
            set
            {
                _RowIndex = value;
                if (Content != null)
                {
                    // Unlike the Content setter, this writes the raw value; a negative RowIndex
                    // set after the content exists reaches Grid as it is.
                    Content.SetValue(Grid.RowProperty, _RowIndex);
                }
            }
        }

        private int _ColumnIndex;
        public int ColumnIndex
        {
            get { return _ColumnIndex; }
            set
            {
                _ColumnIndex = value;
                if (Content != null)
                {
                    Content.SetValue(Grid.ColumnProperty, _ColumnIndex);
                }
            }
        }

        /// <summary>
        /// Spans default to 1, the single-cell span that Grid uses.
        /// </summary>
        private int _RowSpan=1;
        /// <summary>
        /// A span of 2 with RowIndex 3 makes the content cover Grid rows 3 and 4.
        /// </summary>
        public int RowSpan
        {
            get { return _RowSpan; }
            set
            {
                _RowSpan = value;
                if (Content != null)
                {
                    Content.SetValue(Grid.RowSpanProperty, _RowSpan);
                }
            }
        }

        private int _ColumnSpan=1;
        public int ColumnSpan
        {
            get { return _ColumnSpan; }
            set
            {
                _ColumnSpan = value;
                if (Content != null)
                {
                    Content.SetValue(Grid.ColumnSpanProperty, _ColumnSpan);
                }
            }
        }

        /// <summary>
        /// Cells start read-only.
        /// </summary>
        private bool _IsReadOnly = true;
        /// <summary>
        /// Forwarded only when the content is an RCellCtrl; for any other element the value is just
        /// stored.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                _IsReadOnly = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).IsReadOnly = _IsReadOnly;
                }
            }
        }

        /// <summary>
        /// Stored default font size; it reaches the content only when this setter runs or the
        /// content reads it itself.
        /// </summary>
        private double _FontSize = 11;
        /// <summary>
        /// Defaults to 11, in the same units that RCellCtrl.FontSize takes.
        /// </summary>
        public double FontSize
        {
            get { return _FontSize; }
            set
            {
                _FontSize = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).FontSize = _FontSize;
                }
            }
        }

        /// <summary>
        /// Not initialized, so it holds default(Color) until set.
        /// </summary>
        private Color _ForeColor;
        public Color ForeColor
        {
            get { return _ForeColor; }
            set
            {
                _ForeColor = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).ForeColor = _ForeColor;
                }
            }
        }

        private Color _BackgroundColor;
        public Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                _BackgroundColor = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).BackgroundColor = _BackgroundColor;
                }
            }
        }

        /// <summary>
        /// Kept as an int, not a bool, and passed to RCellCtrl unchanged; what each number means is
        /// decided there. Italic, UnderLine and Indent work the same way.
        /// </summary>
        private int _Bold;
        public int Bold
        {
            get { return _Bold; }
            set
            {
                _Bold = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).Bold = _Bold;
                }
            }
        }

        private int _Italic;
        public int Italic
        {
            get { return _Italic; }
            set
            {
                _Italic = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).Italic = _Italic;
                }
            }
        }
        
        private int _Indent;
        public int Indent
        {
            get { return _Indent; }
            set
            {
                _Indent = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).Indent = _Indent;
                }
            }
        }

        /// <summary>
        /// Like Bold and Italic, a numeric code forwarded without checks.
        /// </summary>
        private int _UnderLine;
        public int UnderLine
        {
            get { return _UnderLine; }
            set
            {
                _UnderLine = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).UnderLine = _UnderLine;
                }
            }
        }

        /// <summary>
        /// Stored as text and handed to RCellCtrl unparsed, so no size format is checked here.
        /// </summary>
        private string _BorderSize;
        public string BorderSize
        {
            get { return _BorderSize; }
            set
            {
                _BorderSize = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).BorderSize = _BorderSize;
                }
            }
        }

        /// <summary>
        /// Also kept as a string, not a Color; no parsing happens in this class.
        /// </summary>
        private string _BorderColor;
        public string BorderColor
        {
            get { return _BorderColor; }
            set
            {
                _BorderColor = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).BorderColor = _BorderColor;
                }
            }
        }

        /// <summary>
        /// Numeric alignment code forwarded as is, with no range check; VAlign below behaves the
        /// same.
        /// </summary>
        private int _HAlign;
        public int HAlign
        {
            get { return _HAlign; }
            set
            {
                _HAlign = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).HAlign = _HAlign;
                }
            }
        }

        /// <summary>
        /// Same pattern as HAlign: stored, then forwarded only to an RCellCtrl.
        /// </summary>
        private int _VAlign;
        public int VAlign
        {
            get { return _VAlign; }
            set
            {
                _VAlign = value;
                if (_Content is RCellCtrl)
                {
                    (_Content as RCellCtrl).VAlign = _VAlign;
                }
            }
        }
    }
}

/*
 * Builds a single grid cell from nested WPF elements. An outer Border holds the background and
 * border lines and wraps a two-row inner Grid: the content element sits in the top row and a thin
 * underline strip in the auto-height bottom row. InitCellCtrl builds this tree from the base
 * constructor, so an override must set ContentCtrl before calling the base version. Each
 * formatting property stores its value and immediately pushes it to the elements. The setters
 * check whether the content is a TextBox or TextBlock, since only those take font, colour and
 * read-only settings.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace FI.FIC.Export

{
    public class RCellCtrl : Grid
    {
        /// <summary>
        /// The content is added to the tree only inside InitCellCtrl, so assigning this property
        /// afterwards does not display the new element.
        /// </summary>
        public FrameworkElement ContentCtrl { get; set; }
        /// <summary>
        /// Outer border that receives BackgroundColor, BorderSize and BorderColor.
        /// </summary>
        public Border _ContentBorderCtrl;
        private Grid _ContentGridCtrl;
        /// <summary>
        /// Strip 3 units high in row 1; its top and bottom border lines draw the single or double
        /// underline.
        /// </summary>
        private Border _UnderLineCtrl;

        private Color _ForeColor;
        private Color _BackgroundColor;
        /// <summary>
        /// Bold, Italic, Indent, UnderLine and the two alignments are integer codes whose meanings
        /// are set out in their setters.
        /// </summary>
        private int _Bold = 0;
        private int _Italic = 0;
        private int _Indent = 0;
        private int _UnderLine = 0;
        /// <summary>
        /// Kept as given; BorderSize is a comma-separated list of widths, and BorderColor is passed
        /// to RUserGridCommon.ConvertToColor.
        /// </summary>
        private string _BorderSize;
        private string _BorderColor;
        private int _HAlign = 0;
        private int _VAlign = 0;
        private Boolean _IsReadOnly = true;
        private double _FontSize = 11.0;
        /// <summary>
        /// Calls the virtual InitCellCtrl, so a subclass override runs before that subclass's
        /// constructor body; a plain RCellCtrl ends up with no content element.
        /// </summary>
        public RCellCtrl()
        {
            InitCellCtrl();
        }

        private void RCellCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        protected virtual void InitCellCtrl()
        {
            this.VerticalAlignment = VerticalAlignment.Stretch;

            _ContentBorderCtrl = new Border();
            _ContentBorderCtrl.VerticalAlignment = VerticalAlignment.Stretch;
            // Starts as a thin line in the header colours; BorderSize, BorderColor and
            // BackgroundColor replace these values later.
            _ContentBorderCtrl.BorderThickness = new Thickness(0.5);
            _ContentBorderCtrl.BorderBrush = new SolidColorBrush(RUserGridConst.HeaderBorderColor);
            _ContentBorderCtrl.Background = new SolidColorBrush(RUserGridConst.HeaderDefaultColor);
            this.Children.Add(_ContentBorderCtrl);


            _ContentGridCtrl = new Grid();
            _ContentGridCtrl.VerticalAlignment = VerticalAlignment.Stretch;
            _ContentGridCtrl.RowDefinitions.Add(new RowDefinition());
            // Row 0 takes the remaining height; row 1 sizes to the underline strip. The content
            // has no row set, so it lands in row 0.
            _ContentGridCtrl.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            if(ContentCtrl!=null)
            _ContentGridCtrl.Children.Add(ContentCtrl);

            _UnderLineCtrl = new Border();
            _UnderLineCtrl.Height = 3;
            _UnderLineCtrl.BorderBrush = new SolidColorBrush(Colors.Black);
            _UnderLineCtrl.BorderThickness = new Thickness(0);
            _UnderLineCtrl.VerticalAlignment = VerticalAlignment.Bottom;
            _UnderLineCtrl.Margin = new Thickness(0, 0, 0,2);
            _UnderLineCtrl.SetValue(Grid.RowProperty, 1);
            // Stays collapsed until UnderLine is 1 or 2.
            _UnderLineCtrl.Visibility = Visibility.Collapsed;
            _ContentGridCtrl.Children.Add(_UnderLineCtrl);

            _ContentBorderCtrl.Child = _ContentGridCtrl;
        }
        /// <summary>
        /// Only TextBox content is affected; for any other content the value is just stored.
        /// </summary>
        public Boolean IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                _IsReadOnly = value;
                if (ContentCtrl is TextBox)
                {
                    (ContentCtrl as TextBox).IsReadOnly = _IsReadOnly;
                }
            }
        }

        /// <summary>
        /// Font size, colour, weight and style reach TextBlock and TextBox content only; Image
        /// content ignores them.
        /// </summary>
        public double FontSize
        {
            get { return _FontSize; }
            set
            {
                _FontSize = value;
                if (ContentCtrl is TextBlock)
                {
                    (ContentCtrl as TextBlock).FontSize = _FontSize;
                }
                else if (ContentCtrl is TextBox)
                {
                    (ContentCtrl as TextBox).FontSize = _FontSize;
                }
            }
        }

        public Color ForeColor
        {
            get { return _ForeColor; }
            set
            {
                _ForeColor = value;
                if (ContentCtrl is TextBlock)
                {
                    (ContentCtrl as TextBlock).Foreground = new SolidColorBrush(_ForeColor);
                }
                else if (ContentCtrl is TextBox)
                {
                    (ContentCtrl as TextBox).Foreground = new SolidColorBrush(_ForeColor);
                }
            }
        }

        public Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                _BackgroundColor = value;
                if (ContentCtrl is TextBox)
                {
                    (ContentCtrl as TextBox).Background = new SolidColorBrush(_BackgroundColor);
                }
                // The outer border is repainted in every case; TextBox content is also given the
                // colour so that its own background matches the cell.
                _ContentBorderCtrl.Background = new SolidColorBrush(_BackgroundColor);
            }
        }

        public int Bold
        {
            get { return _Bold; }
            set
            {
                // Only 1 gives bold, and any other value gives normal weight. Italic follows the
                // same rule.
                _Bold = value;
                if (ContentCtrl is TextBlock)
                {
                    (ContentCtrl as TextBlock).FontWeight = (_Bold == 1) ? FontWeights.Bold : FontWeights.Normal;
                }
                else if (ContentCtrl is TextBox)
                {
                    (ContentCtrl as TextBox).FontWeight = (_Bold == 1) ? FontWeights.Bold : FontWeights.Normal;
                }
            }
        }

        public int Italic
        {
            get { return _Italic; }
            set
            {
                _Italic = value;
                if (ContentCtrl is TextBlock)
                {
                    (ContentCtrl as TextBlock).FontStyle = (_Italic == 1) ? FontStyles.Italic : FontStyles.Normal;
                }
                else if (ContentCtrl is TextBox)
                {
                    (ContentCtrl as TextBox).FontStyle = (_Italic == 1) ? FontStyles.Italic : FontStyles.Normal;
                }
            }
        }

        public int Indent
        {
            get { return _Indent; }
            set
            {
                _Indent = value;
                // Each indent step adds 4 units of left margin, so Indent 3 gives 12; the other
                // sides of the margin are kept. ContentCtrl must be set.
                ContentCtrl.Margin = new Thickness(_Indent * 4, ContentCtrl.Margin.Top, ContentCtrl.Margin.Right, ContentCtrl.Margin.Bottom);
            }
        }

        public int UnderLine
        {
            get { return _UnderLine; }
            set
            {
                _UnderLine = value;
                // 1 draws a single 0.5 line at the bottom of the strip, and 2 adds a top line as
                // well, giving two lines across the 3-unit strip. Any other value collapses the
                // strip.
                if (_UnderLine == 1)
                {
                    _UnderLineCtrl.Visibility = Visibility.Visible;
                    _UnderLineCtrl.BorderThickness = new Thickness(0, 0, 0, 0.5);
                }
                else if (_UnderLine == 2)
                {
                    _UnderLineCtrl.Visibility = Visibility.Visible;
                    _UnderLineCtrl.BorderThickness = new Thickness(0, 0.5, 0, 0.5);
                }
                else
                {
                    _UnderLineCtrl.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// One value sets all sides. Two values set left and right, then top and bottom, so "2,1"
        /// gives left 2, top 1, right 2, bottom 1. Four values set left, top, right, bottom; any
        /// other count leaves every side at 0. Null changes nothing.
        /// </summary>
        public string BorderSize
        {
            get { return _BorderSize; }
            set
            {
                _BorderSize = value;
                if (_BorderSize != null)
                {
                    string[] strs = _BorderSize.Split(',');
                    double left = 0, top = 0, right = 0, bottom = 0;
                    if (strs.Length == 1)
                    {
                        // A part that fails to parse reads as 0, because TryParse outputs 0 on
                        // failure.
                        double.TryParse(strs[0], out left);
                        double b = left;
                        bottom = b;
                        right = b;
                        top = b;
                    }
                    else if (strs.Length == 2)
                    {
                        double.TryParse(strs[0], out left);
                        right = left;
                        double.TryParse(strs[1], out top);
                        bottom = top;
                    }
                    else if (strs.Length == 4)
                    {
                        double.TryParse(strs[0], out left);
                        double.TryParse(strs[1], out top);
                        double.TryParse(strs[2], out right);
                        double.TryParse(strs[3], out bottom);
                    }
                    // Negative widths are clamped to 0.
                    left = left < 0 ? 0 : left;
                    top = top < 0 ? 0 : top;
                    right = right < 0 ? 0 : right;
                    bottom = bottom < 0 ? 0 : bottom;
                    if (ContentCtrl is TextBox)
                    {
                        // A TextBox cell never loses a side completely; any zero side falls back
                        // to the default 0.5 line.
                        if (left == 0) left = 0.5;
                        if (top == 0) top = 0.5;
                        if (right == 0) right = 0.5;
                        if (bottom == 0) bottom = 0.5;
                        _ContentBorderCtrl.BorderThickness = new Thickness(left, top, right, bottom);
                    }
                    else
                    {
                        _ContentBorderCtrl.BorderThickness = new Thickness(left, top, right, bottom);
                    }
                }
            }
        }

        public string BorderColor
        {
            get { return _BorderColor; }
            set
            {
                _BorderColor = value;
                if (_BorderColor != null)
                {
                    if (ContentCtrl is TextBox)
                    {
                        // For TextBox content White is passed as the second argument, and any
                        // White result is replaced by the header border colour, so such cells
                        // never get a white border. Other content passes Black instead.
                        Color cc = RUserGridCommon.ConvertToColor(_BorderColor, Colors.White);
                        if (cc == Colors.White)
                            cc = RUserGridConst.HeaderBorderColor;
                        _ContentBorderCtrl.BorderBrush = new SolidColorBrush(cc);
                    }
                    else

                        _ContentBorderCtrl.BorderBrush = new SolidColorBrush(RUserGridCommon.ConvertToColor(_BorderColor, Colors.Black));

                }
            }
        }

        public int HAlign
        {
            get { return _HAlign; }
            set
            {
                _HAlign = value;
                // TextBox content keeps its current alignment. For other content 1, 2 and 3 mean
                // left, centre and right, and any other value stretches.
                if (!(ContentCtrl is TextBox))
                {
                    HorizontalAlignment halign = HorizontalAlignment.Stretch;
                    switch (_HAlign)
                    {
                        case 1:
                            halign = HorizontalAlignment.Left;
                            break;
                        case 2:
                            halign = HorizontalAlignment.Center;
                            break;
                        case 3:
                            halign = HorizontalAlignment.Right;
                            break;
                    }
                    ContentCtrl.HorizontalAlignment = halign;
                }
            }
        }

        public int VAlign
        {
            get { return _VAlign; }
            set
            {
                _VAlign = value;
                // 1, 2 and 3 mean top, centre and bottom, and any other value stretches. This
                // applies to every content type and needs ContentCtrl to be set.
                VerticalAlignment valign = VerticalAlignment.Stretch;
                switch (_VAlign)
                {
                    case 1:
                        valign = VerticalAlignment.Top;
                        break;
                    case 2:
                        valign = VerticalAlignment.Center;
                        break;
                    case 3:
                        valign = VerticalAlignment.Bottom;
                        break;
                }
                ContentCtrl.VerticalAlignment = valign;
            }
        }
    }
}

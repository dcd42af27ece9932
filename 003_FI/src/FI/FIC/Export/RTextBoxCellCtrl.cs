/*
 * Three cell kinds that differ only in their content element. Each InitCellCtrl override assigns a
 * TextBox, TextBlock or Image to ContentCtrl before calling the base, which then places it in the
 * cell's inner grid.
 */
using System.Windows;
using System.Windows.Controls;


namespace FI.FIC.Export
{
    public class RTextBoxCellCtrl : RCellCtrl
    {
        public RTextBoxCellCtrl()
        {
        }

        protected override void InitCellCtrl()
        {
            // The TextBox's own border is removed so that only the cell's outer Border shows.
            ContentCtrl = new TextBox() { BorderThickness = new Thickness(0), Margin = new Thickness(0, 0, 0.7, 0.7) };
            base.InitCellCtrl();
        }

    }

    public class RTextBlockCellCtrl : RCellCtrl
    {
        public RTextBlockCellCtrl()
        {
        }

        protected override void InitCellCtrl()
        {
            ContentCtrl = new TextBlock();
            base.InitCellCtrl();
        }
    }

    public class RImageCellCtrl : RCellCtrl
    {
        public RImageCellCtrl()
        {
        }

        protected override void InitCellCtrl()
        {
            ContentCtrl = new Image() ;
            base.InitCellCtrl();
        }
    }
}

using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace FI.FIC
{
    /// <summary>
    /// Service of the financial report queries, registered with the service processor under
    /// IFRSQuery. It also lends the report renderers its control cloning, used to copy the fixed
    /// rows and cells of a rendered report into the fixed-part table.
    /// </summary>
    public class FRSQueryService : FICServiceBase, IFRSQuery
    {
        /// <summary>
        /// Deep copy of an HTML control: same control type or tag, same attributes and a copy of
        /// every child. The id is copied only with keepID, so the copy can be added to the same
        /// page as the original without a duplicate id. With pageBreak the copy of a page-break
        /// cell drops its colspan and width, which span the whole report and do not fit the fixed
        /// part.
        /// </summary>
        public static Control CloneControl(Control source, bool keepID, bool pageBreak)
        {
            if (source == null)
            {
                return null;
            }

            Control clone;
            LiteralControl literal = source as LiteralControl;
            HtmlGenericControl generic = source as HtmlGenericControl;
            if (literal != null)
            {
                clone = new LiteralControl(literal.Text);
            }
            else if (generic != null)
            {
                clone = new HtmlGenericControl(generic.TagName);
            }
            else
            {
                clone = (Control)Activator.CreateInstance(source.GetType());
            }

            if (keepID && !string.IsNullOrEmpty(source.ID))
            {
                clone.ID = source.ID;
            }

            HtmlControl htmlsource = source as HtmlControl;
            HtmlControl htmlclone = clone as HtmlControl;
            if (htmlsource != null && htmlclone != null)
            {
                foreach (string key in htmlsource.Attributes.Keys)
                {
                    if (!keepID && string.Equals(key, "id", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (pageBreak && (string.Equals(key, "colspan", StringComparison.OrdinalIgnoreCase) || string.Equals(key, "width", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    htmlclone.Attributes[key] = htmlsource.Attributes[key];
                }
            }

            foreach (Control child in source.Controls)
            {
                clone.Controls.Add(CloneControl(child, keepID, false));
            }
            return clone;
        }
    }
}

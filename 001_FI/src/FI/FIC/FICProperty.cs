namespace FI.FIC
{
    /// <summary>
    /// Class FICProperty.
    /// </summary>
    public static class FICProperty
    {
        /// <summary>
        /// The chart name
        /// </summary>
        public static readonly string ChartName = "ChartName";

        /// <summary>
        /// The board name
        /// </summary>
        public static readonly string BoardName = "BoardName";

        /// <summary>
        /// The WSP name
        /// </summary>
        public static readonly string WSPName = "WSPName";

        /// <summary>
        /// The datacube name
        /// </summary>
        public static readonly string DCName = "DCName";

        /// <summary>
        /// The datatable name
        /// </summary>
        public static readonly string DTName = "DTName";

        /// <summary>
        /// The emb datatable name
        /// </summary>
        public static readonly string EmbDTName = "EmbDTName";

        /// <summary>
        /// The emb datacube name
        /// </summary>
        public static readonly string EmbDCName = "EmbDCName";

        /// <summary>
        /// The message name
        /// </summary>
        public static readonly string MessageName = "MessageName";

        /// <summary>
        /// The package name
        /// </summary>
        public static readonly string PackageName = "PackageName";

        /// <summary>
        /// The reference datatable name
        /// </summary>
        public static readonly string RefDTName = "RefDTName";

        /// <summary>
        /// The file relative path
        /// </summary>
        public static readonly string FileRelativePath = "FileRelativePath";

        /// <summary>
        /// The style iid
        /// </summary>
        public static readonly string StyleIID = "StyleIID";

        /// <summary>
        /// The file name
        /// </summary>
        public static readonly string FileName = "FileName";

        /// <summary>
        /// The DCURL
        /// </summary>
        public static readonly string DCURL = "DCURL";

        /// <summary>
        /// Name of the filter
        /// </summary>
        public static readonly string FilterName = "FilterName";

        /// <summary>
        /// Name of the user group
        /// </summary>
        public static readonly string UserGroupName = "UserGroupName";

        /// <summary>
        /// Name of the style
        /// </summary>
        public static readonly string StyleName = "StyleName";

        /// <summary>
        /// Name of the field
        /// </summary>
        public static readonly string FieldName = "FieldName";

        /// <summary>
        /// The parameter caption
        /// </summary>
        public static readonly string ParaCaption = "ParameterName";

        /// <summary>
        /// Name of the plugin
        /// </summary>
        public static readonly string PluginName = "PluginName";

        /// <summary>
        /// Name of the category
        /// </summary>
        public static readonly string CategoryName = "CategoryName";

        /// <summary>
        /// The chart pivot caption
        /// </summary>
        public static readonly string ChartPivotCaption = "ChartPivotCaption";

        /// <summary>
        /// The last select pivot
        /// </summary>
        public static readonly string LastSelectPivot = "LastSelectPivot";

        /// <summary>
        /// The has data
        /// </summary>
        public static readonly string HasData = "HasData";

        /// <summary>
        /// Name of the URL generator
        /// </summary>
        public static readonly string UrlGeneratorName = "UrlGeneratorName";

        /// <summary>
        /// Name of the domain
        /// </summary>
        public static readonly string DomainName = "DomainName";

        /// <summary>
        /// The global variable
        /// </summary>
        public static readonly string GlobalVariable = "GlobalVariable";
    }
}

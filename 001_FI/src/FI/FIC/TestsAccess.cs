using System.Runtime.CompilerServices;

// The test assembly checks the internal value formats (FormatDate, FormatNumberic, ...) and the
// format samples of DataTypeFormat.
[assembly: InternalsVisibleTo("Tests")]

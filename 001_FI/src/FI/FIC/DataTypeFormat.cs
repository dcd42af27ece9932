/*
 * Builds the lists of format choices, each with a rendered sample, that are offered for boolean,
 * date, float, integer and string fields, and renders a one-off "format | example" preview for a
 * chosen format. Formats gathers five arrays from the Get...FormatSet methods, which pass fixed
 * sample values (-12345.6789, -12345, the current time) through GetFieldFormatObj or
 * GetBoolFieldFormatObj. GetFormatExample picks a sample with GetValOfDefaultFormat and renders it
 * through FormatSingleValue and FormatValue, which fall back to plain "{0}" output when a format
 * cannot be applied. The language code given to the constructor drives the localized boolean
 * labels and the DataFormat rendering.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace FI.FIC
{
    public class DataTypeFormat
    {
        /// <summary>
        /// Language code passed on to DataFormat.FormatSingleValue, FormatBool and FormatValue; it
        /// is set once, in the constructor.
        /// </summary>
        private string LanguageCode;

        public DataTypeFormat(string languageCode)
        {
            this.LanguageCode = languageCode;
        }

        /// <summary>
        /// Each property gets a freshly built array, so every call recomputes the samples,
        /// including the date samples based on the current time.
        /// </summary>
        internal DataTypeFormats Formats()
        {
            return new DataTypeFormats()
            {
                dtBoolean = this.GetBoolFormatSet(),
                dtDate = this.GetDateFormatSet(),
                dtFloat = this.GetFloatFormatSet(),
                dtInteger = this.GetIntegerFormatSet(),
                dtString = this.GetStringFormatSet(),
            };
        }

        /// <summary>
        /// Float choices all use -12345.6789 as the sample, so the preview shows rounding to two
        /// decimals and how the negative-number section after ';' is applied. The first entry, a
        /// single space with an empty-string value, stands for no formatting.
        /// </summary>
        private FieldFormatObj[] GetFloatFormatSet()
        {
            List<FieldFormatObj> ffoSet = new List<FieldFormatObj>();
            FieldFormatObj ffo = GetFieldFormatObj(" ", string.Empty);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:#}", -12345.6789);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:#0.00}", -12345.6789);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:#,#0.00}", -12345.6789);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:#,#0.00%}", -12345.6789);
            ffoSet.Add(ffo);
            // Two-section format: the section after ';' is used for negative values, so the
            // negative sample shows in parentheses instead of with a minus sign.
            ffo = GetFieldFormatObj("{0:#,#0.00;(#,#0.00)}", -12345.6789);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:$#,#0.00;($#,#0.00)}", -12345.6789);
            ffoSet.Add(ffo);
            // Here the '%' sits outside the braces, so it is a literal prefix and does not scale
            // the value by 100 the way a '%' inside the format specifier does.
            ffo = GetFieldFormatObj("%{0:#,#0.00}", -12345.6789);
            ffoSet.Add(ffo);

            return ffoSet.ToArray();
        }

        /// <summary>
        /// Integer choices use -12345L as the sample. Unlike the float set, the blank entry also
        /// gets that number, so its example is whatever DataFormat produces for a blank format. The
        /// month-year period entry is appended last.
        /// </summary>
        private FieldFormatObj[] GetIntegerFormatSet()
        {
            List<FieldFormatObj> ffoSet = new List<FieldFormatObj>();
            FieldFormatObj ffo = GetFieldFormatObj(" ", -12345L);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:#}", -12345L);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:#,#}", -12345L);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:#,#%}", -12345L);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:#,#;(#,#)}", -12345L);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:$#,#;($#,##)}", -12345L);
            ffoSet.Add(ffo);

            // Shared with the date set, so both offer the same month-year period choice.
            GetPeriodFormatSet(ffoSet);

            return ffoSet.ToArray();
        }

        /// <summary>
        /// All date and time choices are rendered from one DateTime.Now captured here, so every
        /// sample in the list shows the same instant.
        /// </summary>
        private FieldFormatObj[] GetDateFormatSet()
        {
            List<FieldFormatObj> ffoSet = new List<FieldFormatObj>();

            DateTime now = DateTime.Now;
            FieldFormatObj ffo = GetFieldFormatObj(" ", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:M/d}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:M/d/yy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:M/d/yyyy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MM/dd/yy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MM/dd/yyyy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MMM d,yyyy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:dd-MMM}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:dd-MMM-yy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:dd-MMM-yyyy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MMMM dd, yyyy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:ddd,MMM d,yyyy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:H:m}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:HH:mm}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:HH:mm:ss}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:hh:mm tt}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:hh:mm:ss tt}", now);
            ffoSet.Add(ffo);
            // Minutes, seconds and hundredths of a second only; there is no date or hour part.
            ffo = GetFieldFormatObj("{0:mm:ss.ff}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MM/dd/yy hh:mm tt}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MM/dd/yyyy hh:mm tt}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MM/dd/yy HH:mm}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MM/dd/yyyy HH:mm}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:ddd,MMMM dd,yyyy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:dddd,MMMM dd,yyyy}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:dddd,MMMM dd,yyyy HH:mm}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:dddd,MMMM dd,yyyy HH:mm:ss}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:M/d/yyyy HH:mm}", now);
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MM/dd/yyyy HH:mm:ss}", now);
            ffoSet.Add(ffo);

            GetPeriodFormatSet(ffoSet);

            return ffoSet.ToArray();
        }

        /// <summary>
        /// Appends the month-year period choice to the given list in place. It takes its own
        /// DateTime.Now, which can differ slightly from the time the caller captured.
        /// </summary>
        private void GetPeriodFormatSet(List<FieldFormatObj> ffoSet)
        {
            DateTime now = DateTime.Now;
            FieldFormatObj ffo = GetFieldFormatObj("{0:MMM-yyyy}", now);
            ffoSet.Add(ffo);
        }

        /// <summary>
        /// Boolean choices are "trueText;falseText" pairs: three localized pairs from FormatBool
        /// for this language plus the fixed "1;0". Each one is shown with the text it would display
        /// for true.
        /// </summary>
        private FieldFormatObj[] GetBoolFormatSet()
        {
            List<FieldFormatObj> ffoSet = new List<FieldFormatObj>();

            FormatBool fb = new FormatBool(this.LanguageCode);

            FieldFormatObj ffo = GetBoolFieldFormatObj(fb.BTrue);
            ffoSet.Add(ffo);
            ffo = GetBoolFieldFormatObj(fb.B110);
            ffoSet.Add(ffo);
            ffo = GetBoolFieldFormatObj(fb.BOn);
            ffoSet.Add(ffo);
            ffo = GetBoolFieldFormatObj(fb.BYes);
            ffoSet.Add(ffo);

            return ffoSet.ToArray();
        }

        /// <summary>
        /// Turns a "trueText;falseText" string into a choice whose Example is the half that matches
        /// val. A string that does not split into exactly two parts shows the literal True or
        /// False. A null string makes Split throw, and the catch gives the same result. For "1;0"
        /// with val true, the Example is "1" and Display is "1;0 | 1".
        /// </summary>
        private static FieldFormatObj GetBoolFieldFormatObj(string formatstring, bool val = true)
        {
            FieldFormatObj ffo = new FieldFormatObj();
            ffo.FormatX = formatstring == null ? "" : formatstring;
            try
            {
                string[] ary = formatstring.Split(';');
                if (ary.Length == 2)
                {
                    if (val)
                        ffo.Example = ary[0];
                    else
                        ffo.Example = ary[1];
                }
                else
                {
                    if (val)
                        ffo.Example = "True";
                    else
                        ffo.Example = "False";
                }
            }
            catch
            {
                if (val)
                    ffo.Example = "True";
                else
                    ffo.Example = "False";
            }

            // No localized rendering happens here, so the US-English example is the same text.
            ffo.UsEnExample = ffo.Example;
            ffo.Display = ffo.FormatX + " | " + ffo.Example;
            return ffo;
        }

        /// <summary>
        /// The blank entry is built by hand, so its Example is a space rather than a rendered
        /// value. "{0}" passes text through unchanged, and the month-year period format is also
        /// offered for string fields that hold period values.
        /// </summary>
        private FieldFormatObj[] GetStringFormatSet()
        {
            List<FieldFormatObj> ffoSet = new List<FieldFormatObj>();
            FieldFormatObj ffo = new FieldFormatObj();
            ffo.FormatX = @" ";
            ffo.Example = @" ";
            ffo.Display = @" ";
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0}", "Customize text");
            ffoSet.Add(ffo);
            ffo = GetFieldFormatObj("{0:MMM-yyyy}", DateTime.Now);
            ffoSet.Add(ffo);

            return ffoSet.ToArray();
        }

        /// <summary>
        /// Renders val with DataFormat for this language and stores the result as both the
        /// localized and the US-English example. If rendering throws, the exception is swallowed,
        /// Example keeps its default and Display ends with " | " and nothing after it.
        /// </summary>
        private FieldFormatObj GetFieldFormatObj(string formatString, object val)
        {
            FieldFormatObj ffo = new FieldFormatObj();
            ffo.FormatX = (formatString == null) ? "" : formatString;
            try
            {
                ffo.UsEnExample = ffo.Example = DataFormat.FormatSingleValue(formatString, val, this.LanguageCode);
            }
            catch { }
            ffo.Display = ffo.FormatX + " | " + ffo.Example;
            return ffo;
        }

        /// <summary>
        /// Builds the "format | example" preview for a field whose DBDataType is typ. A null, blank
        /// or "{0}" format gives an empty string, meaning no preview. Otherwise a sample value is
        /// chosen for the format and type and then rendered; isPivot is passed on and only affects
        /// DateTime values.
        /// </summary>
        internal string GetFormatExample(string format, long typ, bool isPivot)
        {
            string exampleStr = "";
            format = (format == null) ? "" : format.Trim();
            if (string.IsNullOrEmpty(format.Trim()) || string.IsNullOrEmpty(format.Trim()) || format.Trim() == "{0}")
                exampleStr = string.Empty;
            else
            {
                if ((DBDataType)typ == DBDataType.Boolean)
                {
                    if (string.IsNullOrEmpty(format.Trim()) || format == "{0}")
                    {
                        format = new FormatBool(this.LanguageCode).BTrue;
                    }
                }
                object exampleObj = this.GetValOfDefaultFormat(format, typ);
                exampleStr = format + " | " + this.FormatSingleValue(format, exampleObj, isPivot);
            }

            return exampleStr;
        }

        /// <summary>
        /// Chooses the sample to render. A special format's default digits come first, then
        /// DateTime.Now for a period format, and otherwise a value by field type, for example
        /// -12345L for Integer and "10" for any type not listed.
        /// </summary>
        private object GetValOfDefaultFormat(string format, long fieldType)
        {
            object exampleObj = null;
            string special;
            if (this.ResolveSpecialStringFormat(format, out special))
            {
                exampleObj = this.GetFieldSpecialDefVal(special);
            }
            else if (DataFormat.IsPeriodFormat(format))
            {
                exampleObj = DateTime.Now;
            }
            else
            {
                switch ((DBDataType)fieldType)
                {
                    case DBDataType.Boolean:
                        exampleObj = true;
                        break;
                    case DBDataType.DateTime:
                        exampleObj = DateTime.Now;
                        break;
                    case DBDataType.Integer:
                        exampleObj = -12345L;
                        break;
                    case DBDataType.Float:
                        exampleObj = -12345.6789;
                        break;
                    default:
                        exampleObj = "10";
                        break;
                }
            }

            return exampleObj;
        }

        /// <summary>
        /// Tests format against each pattern in zipFormats, ignoring case. The first pattern that
        /// matches ends the search, and its matched text becomes realFormat. A null or blank format
        /// is never special, and realFormat is then the input, with null turned into an empty
        /// string.
        /// </summary>
        private bool ResolveSpecialStringFormat(string format, out string realFormat)
        {
            if (format == null)
                format = "";
            realFormat = format;
            MatchCollection mc = null;
            List<string> zipFormats = new List<string>();
            bool isSpecialFormat = false;
            if (!string.IsNullOrEmpty(format.Trim()))
            {
                for (int i = 0; i < zipFormats.Count; i++)
                {
                    Regex rx = new Regex(zipFormats[i], RegexOptions.IgnoreCase);
                    mc = rx.Matches(format);
                    if (mc.Count > 0)
                    {
                        realFormat = mc[0].Value;
                        isSpecialFormat = true;
                        break;
                    }
                } 
            }

            return isSpecialFormat;
        }

        /// <summary>
        /// Formats val for a special format. The index of the first zipFormats pattern that matches
        /// format picks the case. The digits are padded or grouped, and the grouped text replaces
        /// the matched part of format through the same Regex. With no matching pattern, or with a
        /// blank format or value, the value's plain text is returned; a null value gives an empty
        /// string.
        /// </summary>
        public string ResolveSpecialStringFormat2(string format, object val)
        {
            string resultStr = "";
            if (format == null)
                format = "";
            if (val == null)
                resultStr = "";
            else
                resultStr = val.ToString();
            string buf = "";
            Regex rx = null;
            MatchCollection mc = null;
            List<string> zipFormats = new List<string>();
            int specFormatIdx = -1;
            if (!string.IsNullOrEmpty(format.Trim()) && !string.IsNullOrEmpty(resultStr.Trim()))
            {
                for (int i = 0; i < zipFormats.Count; i++)
                {
                    rx = new Regex(zipFormats[i], RegexOptions.IgnoreCase);
                    try
                    {
                        mc = rx.Matches(format);
                    }
                    catch
                    {
                    }
                    if (mc.Count > 0)
                    {
                        specFormatIdx = i;
                        break;
                    }
                } 
            }

            if (specFormatIdx >= 0 && specFormatIdx < zipFormats.Count)
            {
                switch (specFormatIdx)
                {
                    //zip code
                    case 0:
                        buf = "";
                        // Left-pads to five digits, so "123" becomes "00123". Longer values are
                        // left as they are.
                        for (int i = 0; i < 5 - resultStr.Length; i++)
                        {
                            buf += "0";
                        }
                        resultStr = buf + resultStr;
                        resultStr = rx.Replace(format, resultStr);
                        break;
                    case 1:
                        //zip code4
                        buf = "";
                        for (int i = 0; i < 9 - resultStr.Length; i++)
                        {
                            buf += "0";
                        }
                        resultStr = buf + resultStr;
                        // Pads to nine digits and splits off the last four, so "123456789" becomes
                        // "12345-6789".
                        resultStr = resultStr.Substring(0, resultStr.Length - 4) + "-" + resultStr.Substring(resultStr.Length - 4);
                        resultStr = rx.Replace(format, resultStr);
                        break;
                    case 2:
                        //phone number
                        if (resultStr.Length < 5)
                        {
                            // Phone grouping depends on length. Fewer than 5 digits get only a
                            // leading dash ("1234" gives "-1234"). From 5 to 7 digits, a dash goes
                            // before the last four ("5551234" gives "555-1234").
                            resultStr = "-" + resultStr;
                        }
                        else if (resultStr.Length < 8)
                        {
                            resultStr = resultStr.Substring(0, resultStr.Length - 4) + "-" + resultStr.Substring(resultStr.Length - 4);
                        }
                        else
                        {
                            // With eight or more digits, all but the last seven go in parentheses,
                            // then three digits, a dash and four more, so "1234567890" becomes
                            // "(123) 456-7890".
                            resultStr = "(" + resultStr.Substring(0, resultStr.Length - 7) + ") " + resultStr.Substring(resultStr.Length - 7, 3) + "-" + resultStr.Substring(resultStr.Length - 4);
                        }
                        resultStr = rx.Replace(format, resultStr);
                        break;
                    case 3:
                        //social security number
                        buf = "";
                        for (int i = 0; i < 9 - resultStr.Length; i++)
                        {
                            buf += "0";
                        }
                        resultStr = buf + resultStr;
                        // Pads to nine digits and groups them 3-2-4, so "123456789" becomes
                        // "123-45-6789".
                        resultStr = resultStr.Substring(0, resultStr.Length - 6) + "-" + resultStr.Substring(resultStr.Length - 6, 2) + "-" + resultStr.Substring(resultStr.Length - 4);
                        resultStr = rx.Replace(format, resultStr);
                        break;
                    default:
                        break;
                }
            }
                
            return resultStr;
        }

        /// <summary>
        /// Returns the sample digits used to preview a special format, matched by name such as
        /// "{Zip Code}" with case ignored. Any other name, including null, gives an empty string.
        /// </summary>
        private string GetFieldSpecialDefVal(string formatString)
        {
            string val = "";
            if (formatString == null)
                formatString = "";
            if (string.Equals(formatString, "{Zip Code}", StringComparison.OrdinalIgnoreCase))
            { val = @"12345"; }
            else if (string.Equals(formatString, "{Zip Code 4}", StringComparison.OrdinalIgnoreCase))
            { val = @"123456789"; }
            else if (string.Equals(formatString, "{Phone Number}", StringComparison.OrdinalIgnoreCase))
            { val = @"1234567890"; }
            else if (string.Equals(formatString, "{Social Security Number}", StringComparison.OrdinalIgnoreCase))
            { val = @"123456789"; }

            return val;
        }

        /// <summary>
        /// Renders the preview sample, and a null value gives an empty string. Booleans take the
        /// text before ';' for true and the text after it for false (format "Yes;No" with false
        /// gives "No"); without a ';' they use the value's own text. Other values go to
        /// FormatValue. Before that, a period format applied to a value that is not a DateTime
        /// turns the value into a date.
        /// </summary>
        private string FormatSingleValue(string format, object objVal, bool isPivot)
        {
            object val = objVal;
            if (val == null)
                return "";
            if (!isPivot && objVal.GetType() == typeof(DateTime))
            {
                if (string.IsNullOrEmpty(format.Trim()) || string.IsNullOrEmpty(format.Trim()) || format.Trim() == "{0}")
                {
                    format = "{0}";
                }
            }
            // A blank format becomes "{0}", so the value is printed without formatting.
            if (string.IsNullOrEmpty(format.Trim()))
                format = "{0}";
            string example = "";
            if (val.GetType() == typeof(bool))
            {
                //True-False;Yes-No;1-0;On-Off
                //True;1;On;Yes
                //length>=2;include ';'
                int splitPos = format.IndexOf(";");
                if (splitPos >= 0)
                {
                    example = (bool)val ? format.Remove(splitPos) : format.Remove(0, splitPos + 1);
                }
                else
                {
                    example = val.ToString();
                }
            }
            else
            {
                // A period format on a value that is not a date reads the value as a year, a month
                // and an optional day, with one separator repeated between the parts. "202403"
                // gives 1 March 2024 and "2024-03-15" gives 15 March 2024; a missing day defaults
                // to 1.
                if (val.GetType() != typeof(DateTime) && DataFormat.IsPeriodFormat(format))
                {
                    string source = val.ToString();
                    //Yyyymmdd	or Yyyymm or Yyyy
                    string s = @"^(\d{4})([\-,\\,\/]?)([0-1]\d)(\2([0-3]\d)?)$";
                    Match r = System.Text.RegularExpressions.Regex.Match(source, s);
                    if (r.Success)
                    {
                        try
                        {
                            int year = Convert.ToInt32(r.Groups[1].Value);
                            int month = Convert.ToInt32(r.Groups[3].Value);
                            int day = 1;
                            if (r.Groups.Count > 5 && !string.IsNullOrEmpty(r.Groups[5].Value))
                            {
                                day = Convert.ToInt32(r.Groups[5].Value);
                            }
                            val = new DateTime(year, month, day);
                        }
                        catch
                        {
                            // An impossible date, such as month 13, makes the DateTime constructor
                            // throw, and the value is then printed unformatted.
                            format = "{0}";
                        }
                    }
                    else
                    {
                        // Text that is not in year-month(-day) form is also printed unformatted.
                        format = "{0}";
                    }
                }
                example = this.FormatValue(format, this.LanguageCode, val);
            }
            return example;
        }

        /// <summary>
        /// Applies format to the values with string.Format, and an empty first value gives an empty
        /// string. A special format is handed to ResolveSpecialStringFormat2 instead. If the result
        /// equals the format itself, as with a format that has no placeholder, the value is printed
        /// with "{0}". If formatting throws, a single value falls back to its ToString text.
        /// </summary>
        private string FormatValue(string format, string languageCode, params object[] objVal)
        {
            string val = string.Empty;
            if (objVal.Length == 1 && objVal[0].ToString() == "")
            {
                return string.Empty;
            }
            try
            {
                if (objVal != null && objVal.Length > 0 && (objVal[0] != null || objVal.Length > 1))
                {
                    string special;
                    if (this.ResolveSpecialStringFormat(format, out special))
                    {
                        val = this.ResolveSpecialStringFormat2(format, objVal[0]);
                    }
                    else
                    {
                        val = string.Format(format, objVal);
                        if (val == format && objVal != null)
                        {
                            val = string.Format("{0}", objVal);
                        }
                    }
                }
            }
            catch
            {
                if (objVal.Length == 1)
                    val = (objVal[0] == null ? "" : objVal[0].ToString());
            }

            return val;
        }

        /// <summary>
        /// Returns the CultureInfo for languageCode, using en-us when the code is blank or no
        /// culture can be created from it.
        /// </summary>
        private CultureInfo GetCulture(string languageCode)
        {
            string culture = languageCode;
            if (string.IsNullOrEmpty(culture.Trim()))
            {
                culture = "en-us";
            }
            CultureInfo cultureInfo = null;
            try
            {
                cultureInfo = new CultureInfo(culture);
            }
            catch
            {
                cultureInfo = new CultureInfo("en-us");
            }
            return cultureInfo;
        }
    }

    /// <summary>
    /// Supplies the boolean display pairs as "trueText;falseText" strings: a fixed "1;0" and three
    /// localized pairs looked up for the language code.
    /// </summary>
    internal class FormatBool
    {
        private string LanguageCode;

        public FormatBool(string languageCode)
        { LanguageCode = languageCode; }

        //1;0
        public string B110 = "1;0";

        /// <summary>
        /// Read from the resource key on every access. GetBoolFieldFormatObj and FormatSingleValue
        /// split the text at ';' into the true and false parts.
        /// </summary>
        public string BYes
        {
            get
            {
                return ResManager.GetLanguage(this.LanguageCode, "VALRITRA_ZALVITRA_Client_Wizard_ChartWizardHelper_A283");
            }
        }

        public string BTrue
        {
            get
            {
                return ResManager.GetLanguage(this.LanguageCode, "VALRITRA_ZALVITRA_Client_Wizard_ChartWizardHelper_A284");
            }
        }

        public string BOn
        {
            get
            {
                return ResManager.GetLanguage(this.LanguageCode, "VALRITRA_ZALVITRA_Client_Wizard_ChartWizardHelper_A285");
            }
        }
    }
}

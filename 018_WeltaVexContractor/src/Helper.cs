/*
 * Static helpers shared across the site: value checks, conversions from sentinel values to null,
 * reflection-based property copying, image thumbnails, and a lookup of MIME types by file
 * extension. The static constructor fills FileTypes before first use. IsNullDateTime treats dates
 * earlier than DBMinDateTime as null, while DateValueToNull also returns null for that exact date;
 * negative numbers count as absent. GetThumbImg passes the image through RotateImage and Scale to
 * produce a PNG that fits the requested box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using System.Web;
using System.Web.Security;
using System.Drawing.Imaging;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Resources;
using Newtonsoft.Json;

namespace WeltaVex.Contractor
{
    public class Helper
    {
        public static readonly DateTime DBMinDateTime = new DateTime(1900, 01, 01);
        /// <summary>
        /// The case-insensitive comparer lets ".JPG" and ".jpg" find the same entry.
        /// </summary>
        public static readonly Dictionary<string, string> FileTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Entries carry the leading dot, matching the form GetFileExtention returns, so IsImage
        /// can compare them directly.
        /// </summary>
        public static readonly string[] ImageTypes = new string[] { ".jfif", ".jpg", ".jpeg", ".bmp", ".png", ".tiff", ".gif" };
        public static readonly string[] DevAccounts = new string[] { "developer1@company.example", "developer2@company.example",
            "developer3@company.example",
             "developer4@company.example",
             "developer5@company.example"
        };

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each extension may be added only once here.
        /// </summary>
        static Helper()
        {
            FileTypes.Add(".jfif", "image/jpeg");
            FileTypes.Add(".jpg", "image/jpeg");
            FileTypes.Add(".jpeg", "image/jpeg");
            FileTypes.Add(".bmp", "image/jpeg");
            FileTypes.Add(".gif", "image/jpeg");
            FileTypes.Add(".png", "image/png");
            FileTypes.Add(".tiff", "image/tiff");


            //collect videos and autdio content types
            FileTypes.Add(".mp4", "video/mp4");
            FileTypes.Add(".mp3", "audio/mpeg");
            FileTypes.Add(".mp2", "audio/mp2");
            FileTypes.Add(".m4e", "video/mp4");
            FileTypes.Add(".mpeg", "video/mpg");
            FileTypes.Add(".avi", "video/avi");
            FileTypes.Add(".mov", "video/quicktime");

            FileTypes.Add(".pdf", "application/pdf");
        }

        public static bool IsNullDateTime(DateTime? dt)
        {
            // Only dates strictly earlier than DBMinDateTime count as null; the minimum itself
            // does not.
            return dt == null || dt < DBMinDateTime;
        }

        public static bool IsTrue(string s)
        {
            // "Yes" and "True" match case-insensitively, while "1" must match exactly; null
            // matches none of them and gives false.
            return string.Compare(s, "Yes", true) == 0 || string.Compare(s, "True", true) == 0 || string.Compare(s, "1") == 0;
        }

        public static bool Contains(string text, string val)
        {
            // Null, empty or whitespace text gives false without searching; val must not be null.
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text.IndexOf(val, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return false;
        }

        /// <summary>
        /// For each writable property on the destination, copies the source property with the same
        /// name and exactly the same type. Properties with no match are left as they are, and a
        /// getter or setter that throws is skipped so the remaining properties still copy.
        /// </summary>
        public static void CloneProperty(object objDes, object objSrc)
        {
            if (objDes == null || objSrc == null)
                return;

            //clone the properties
            System.Reflection.PropertyInfo[] pp = objDes.GetType().GetProperties();
            Type tSrc = objSrc.GetType();
            foreach (System.Reflection.PropertyInfo p in pp)
            {
                if (!p.CanWrite)
                    continue;

                System.Reflection.PropertyInfo ps = tSrc.GetProperty(p.Name, p.PropertyType);
                if (ps == null || !ps.CanRead)
                    continue;

                try
                {
                    p.SetValue(objDes, ps.GetValue(objSrc, null), null);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }
        }

        public static object DateValueToNull(DateTime date)
        {
            if (date <= DBMinDateTime)
                return null;
            else
                return date;
        }

        /// <summary>
        /// Moves the date forward one day minus one second, so a date at midnight becomes 23:59:59
        /// of the same day; a date with a later time of day lands on the next day.
        /// </summary>
        public static object DateValueToNullOrBigHour(DateTime date)
        {
            if (date <= DBMinDateTime)
                return null;
            else
                return date.AddDays(1).AddSeconds(-1);
        }

        public static object NumberValueToNull(int value)
        {
            // Zero is a real value and is kept; only negative numbers become null.
            if (value < 0)
                return null;
            else
                return value;
        }
        public static object NumberValueToNull(double value)
        {
            if (value < 0)
                return null;
            else
                return value;
        }

        public static string GetDefaultOdoUnitString()
        {
            // Any unit other than kilometres reads as "Mile".
            if (SystemParams.CustomerDetail.OdometerUnit == Zenlanix.Standard.Units.DistanceUnits.Kilometres)
                return "Kilometre";
            else
                return "Mile";
        }


        public static System.Drawing.Color ConvertHtmlColor(string color, System.Drawing.Color def)
        {
            System.Drawing.Color fRet = def;
            // The pattern is not anchored, so any text containing "#" and six hex digits passes;
            // FromHtml may still fail, and then def is returned. Three-digit forms such as "#fff"
            // return def, and color must not be null because the match runs outside the try.
            if (System.Text.RegularExpressions.Regex.IsMatch(color, "#([0-9a-fA-F]{6})"))
            {
                try
                {
                    fRet = System.Drawing.ColorTranslator.FromHtml(color);
                }
                catch { }
            }
            return fRet;
        }

        /// <summary>
        /// Any failure, such as bytes that are not an image, returns the input bytes unchanged, so
        /// the result may be the original rather than a thumbnail. The output is always PNG, and
        /// small images are scaled up to fit the box.
        /// </summary>
        public static byte[] GetThumbImg(byte[] buff, int width = 300, int height = 300)
        {
            try
            {
                using (System.IO.MemoryStream sm = new System.IO.MemoryStream(buff))
                {
                    sm.Position = 0;
                    using System.Drawing.Image img = RotateImage(sm);
                    Tuple<int, int> t = Scale(img.Width, img.Height, width, height);
                    using System.Drawing.Image thumb = new System.Drawing.Bitmap(img, t.Item1, t.Item2);
                    using (System.IO.MemoryStream output = new System.IO.MemoryStream())
                    {
                        thumb.Save(output, System.Drawing.Imaging.ImageFormat.Png);
                        output.Position = 0;
                        return output.ToArray();
                    }
                }
            }
            catch
            {
                return buff;
            }

        }




        /// <summary>
        /// Keeps the source aspect ratio: the width is first set to the box width, and if the
        /// height derived from it exceeds the box, the height is set to the box and the width is
        /// derived instead. Traced: 4000x3000 into 300x300 gives 300x225, and 1000x2000 gives
        /// 150x300. Results are truncated toward zero.
        /// </summary>
        static Tuple<int, int> Scale(int src_width, int src_height, int dest_width, int dest_height)
        {
            double r0 = (double)src_width / (double)src_height;
            double w1 = dest_width;
            double h1 = w1 / r0;
            if (h1 > dest_height)
            {
                h1 = dest_height;
                w1 = h1 * r0;
            }

            return new Tuple<int, int>((int)w1, (int)h1);
        }

        /// <summary>
        /// Takes the first byte of the property item with id 274, if present, and applies the
        /// RotateFlip matched to it for values 2 to 8; a missing item or any other value leaves the
        /// image as loaded. The stream must stay open while the image is in use, and GetThumbImg
        /// disposes it only after saving.
        /// </summary>
        static System.Drawing.Bitmap RotateImage(System.IO.Stream sm)
        {
            System.Drawing.Image img = System.Drawing.Image.FromStream(sm);
            System.Drawing.Imaging.PropertyItem[] items = img.PropertyItems;
            byte orientationvalue = 0;
            var items1 = items.Where(m => m.Id == 274).ToArray();
            if (items1.Length > 0 && items1[0].Value != null && items1[0].Value.Length > 0)
                orientationvalue = items1[0].Value[0];
            switch (orientationvalue)
            {
                case 2:
                    img.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                    break;
                case 3:
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                    break;
                case 4:
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                    break;
                case 5:
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipX);
                    break;
                case 6:
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                    break;
                case 7:
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipX);
                    break;
                case 8:
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                    break;
            }
            // Image.FromStream returns a Metafile for vector formats, and this cast then throws;
            // GetThumbImg catches the exception and returns the original bytes.
            return (System.Drawing.Bitmap)img;
        }

        public static bool IsEmail(string email)
        {
            // The address must start with a word character, may then use word characters, "-", "."
            // or "+", and needs a domain with at least one dot after the "@".
            string strRegex = @"^\w[-\w.+]*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
            Regex re = new Regex(strRegex);
            return re.IsMatch(email);
        }

        public static bool IsNumber(string str)
        {
            // Accepts only one or more digits, with no sign or decimal point; in .NET, \d also
            // matches Unicode digits from other scripts.
            string strRegex = @"^\d+$";
            Regex re = new Regex(strRegex);
            return re.IsMatch(str);
        }

        /// <summary>
        /// Note: JPG is the default file extension.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetFileExtention(string filename)
        {
            // Returns the text from the last dot onward, dot included. A name with no dot, only a
            // leading dot (".png", since its index is 0) or a trailing dot ("a.") falls back to
            // ".jpg".
            if (string.IsNullOrWhiteSpace(filename))
            {
                return ".jpg";
            }

            int startidx = filename.LastIndexOf('.');
            if (startidx > 0 && startidx < (filename.Length - 1))
            {
                return filename.Substring(startidx);
            }
            else
            {
                return ".jpg";
            }
        }

        /// <summary>
        /// filetype must include the leading dot, as in ".PNG"; the comparison ignores case.
        /// </summary>
        public static bool IsImage(string filetype)
        {
            foreach (string m in Helper.ImageTypes)
            {
                if (string.Equals(m, filetype, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static double? ConvertToDouble(string d, double? def = null)
        {
            // Null or empty input returns null even when def is given; def is returned only for
            // text that fails to parse.
            if (string.IsNullOrEmpty(d))
            {
                return null;
            }
            double dvalue;
            if (double.TryParse(d, out dvalue))
            {
                return dvalue;
            }
            return def;
        }
        public static int ConvertToInt32(string d, int def = 0)
        {
            // Null, empty, non-numeric or out-of-range text returns def.
            int dvalue;
            if (int.TryParse(d, out dvalue))
            {
                return dvalue;
            }
            return def;
        }

    }
}

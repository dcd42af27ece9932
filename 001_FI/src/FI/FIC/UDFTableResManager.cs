using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace FI.FIC
{
    /// <summary>
    /// Static helpers that copy property values between objects through reflection. Only public
    /// instance properties are visited, since GetProperties is called without binding flags.
    /// </summary>
    public class ObjectAssistance
    {
        /// <summary>
        /// 深度复制，适用于对缓存的对象复制操作，相反会导致缓存数据被修改。
        /// 实体类中不能包含只读属性。
        /// </summary>
        /// <param name="sourceObj"></param>
        /// <param name="desObj"></param>
        public static void DeepClone(object sourceObj, object desObj) 
        {
            if (sourceObj == null)
            {
                throw new ArgumentNullException("sourceObj");
            }
            if (desObj == null)
            {
                throw new ArgumentNullException("desObj");
                
            }
            // The destination must have the same runtime type as the source or derive from it. The
            // type names are compared as strings, so two types sharing a full name but loaded from
            // different assemblies pass this check.
            if (sourceObj.GetType().ToString() != desObj.GetType().ToString() && !desObj.GetType().IsSubclassOf(sourceObj.GetType()))
            {
                throw new ArgumentException(string.Format("DeepClone:the type isn't equal between source object and destination object.  Source object type is {0} and Destination object type is {1}.", sourceObj.GetType().ToString(), desObj.GetType().ToString()));
            }
            var properties = sourceObj.GetType().GetProperties();
            foreach (var property in properties)
            {
                // Properties lacking either a getter or a setter are skipped silently. An indexer
                // counts as readable and writable, so it is not skipped here; GetValue with no
                // index arguments then throws.
                if (!property.CanWrite || !property.CanRead)
                {
                    continue;
                }
                var value = property.GetValue(sourceObj, null);
                // A null source value is skipped, so the destination keeps whatever it already
                // held and is not cleared.
                if (value == null)
                {
                    continue;
                }
                // Any generic property type other than Nullable<T> is handled as a collection. It is
                // built with its parameterless constructor and filled through its Add method. Unless
                // it is a value type or string, its first type argument must also have a
                // parameterless constructor, because each such item is cloned into a new instance.
                // For Dictionary<K,V> this path throws or produces the wrong result.
                if (property.PropertyType.IsGenericType && Nullable.GetUnderlyingType(property.PropertyType) == null)
                {
                    var cloneValue = Activator.CreateInstance(property.PropertyType);
                    var type = property.PropertyType.GetGenericArguments()[0];
                    // GetEnumerator is resolved by name on the declared property type. A type that
                    // exposes more than one overload of that name makes GetMethod throw an
                    // AmbiguousMatchException.
                    var valueEnumerator = (System.Collections.IEnumerator)property.PropertyType.GetMethod("GetEnumerator").Invoke(value, null);
                    while (valueEnumerator.MoveNext())
                    {
                        object cloneGenericItemValue;
                        // Strings and value types are added as they are. Every other element is
                        // cloned into a fresh instance of the item type. The type check at
                        // the top of DeepClone throws for any element whose runtime type differs
                        // from that type and does not derive from it.
                        if (type.IsValueType || type == typeof(string))
                        {
                            cloneGenericItemValue = valueEnumerator.Current;
                        }
                        else
                        {
                            cloneGenericItemValue = Activator.CreateInstance(type);
                            DeepClone(valueEnumerator.Current, cloneGenericItemValue);
                        }
                        property.PropertyType.InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, cloneValue, new object[] { cloneGenericItemValue });
                    }
                    property.SetValue(desObj, cloneValue, null);
                }
                else if(property.PropertyType != typeof(string) && property.PropertyType.IsClass)
                {
                    
                    var cloneValue = Activator.CreateInstance(property.PropertyType);
                    DeepClone(value, cloneValue);
                    property.SetValue(desObj, cloneValue, null);
                }
                else
                {
                    // This is a plain assignment. Value types are copied by value; strings and
                    // interface-typed values end up referenced by both objects.
                    property.SetValue(desObj, value, null);
                }

            }
        }
        /// <summary>
        /// 浅层复制，复制可读可写的属性（若属性值为空则不复制，若存在于前者但不存在于后者的属性，则略过），存在于前者但不存在于后者的属性，则略过。
        /// </summary>
        /// <param name="sourceObj"></param>
        /// <param name="desObj"></param>
        public static void ShadowClone(object sourceObj,object desObj)
        {
            if (sourceObj == null)
            {
                throw new ArgumentNullException("sourceObj");
            }
            if (desObj == null)
            {
                throw new ArgumentNullException("desObj");

            }
            Type type1=sourceObj.GetType();
            Type type2=desObj.GetType();
            System.Reflection.PropertyInfo[] properties1=type1.GetProperties();
            System.Reflection.PropertyInfo[] properties2 = type2.GetProperties();
            // Properties are paired by name in a nested loop, which costs O(n·m) for n source and
            // m destination properties. Matching is case-sensitive, and a source property with no
            // namesake on the destination is ignored.
            foreach (var p1 in properties1)
            {
                //前者可读才进行后续操作
                if (p1.CanRead)
                {
                    foreach (var p2 in properties2)
                    {
                        //若名称相同，则进行赋值操作
                        if (p1.Name == p2.Name)
                        {
                            //且后者可写
                            if (p2.CanWrite)
                            {
                                //前者属性值为空，则直接结束循环，且不进行赋值操作
                                object value1 = p1.GetValue(sourceObj, null);
                                // A null source value leaves the destination property untouched
                                // and moves on to the next source property.
                                if (value1 == null)
                                {
                                    break;
                                }
                                p2.SetValue(desObj,value1,null);
                            }//若不可写，则直接结束此循环，进行下一个前者，因为属性是唯一的，若有相同，则后者也是只读的
                            // Only the first destination property with a matching name is used.
                            // That one is assumed to be the only property of that name.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Despite the name, this returns the same reference and makes no copy, so any change made
        /// by the caller affects the cached object.
        /// </summary>
        public static object CacheDeepClone(object sourceObj)
        {
            if (sourceObj == null)
            {
                throw FIError.Exception(0x65023005);
            }
            return sourceObj;
        }
    }


    /// <summary>
    /// This holds the client language for each thread.
    /// </summary>
    public class ResLanguage
    {
        /// <summary>
        /// ThreadStatic makes each thread see its own value. A field initializer would run on only
        /// one thread, which is why none is used here. The lock does not order access between
        /// threads, because no thread shares this storage with another.
        /// </summary>
        [ThreadStatic]
        private static string currentLanguage;
        private static readonly object _lock = new object();
        public static string ClientCurrentLanguage
        {
            get
            {
                lock (_lock)
                {
                    // A thread that has never set a value, or has set an empty string, gets
                    // FICUtility.DefaultLanguageCode.
                    return string.IsNullOrEmpty(currentLanguage) ? FICUtility.DefaultLanguageCode : currentLanguage;
                }

            }
            set
            {
                lock (_lock)
                {
                    currentLanguage = value;
                }
            }
        }
    }


    /// <summary>
    /// ResourceManage
    /// </summary>
    public class ResManager
    {
        #region IsChineseCulture/IsChineseCulture

        static string[] ChineseCultureNames = new string[] { "zh-cn", "zh-hans", "zh-hk", "zh-mo", "zh-hant", "zh-chs", "zh-cht" };
        /// <summary>
        /// Whether the language is a chinese language
        /// </summary>
        /// <param name="culname"></param>
        /// <returns></returns>
        public static bool IsChineseCulture(string culname)
        {
            foreach (string c in ChineseCultureNames)
            {
                // The third argument to Compare, true, makes the match case-insensitive, so
                // "ZH-CN" matches "zh-cn". A bare "zh" is not in the list and returns false.
                if (string.Compare(c, culname, true) == 0)
                    return true;
            }
            return false;
        }

        static string[] FrenchCurlureNames = new string[] { "fr", "fr-fr", "fr-ca", "fr-ch" };
        /// <summary>
        /// Whether the language is a french language
        /// </summary>
        /// <param name="culname"></param>
        /// <returns></returns>
        public static bool IsFrenchCulture(string culname)
        {
            // The match is case-insensitive. Other French regions, such as "fr-be", are not in the
            // list and return false.
            foreach (string item in FrenchCurlureNames)
            {
                if (string.Compare(item, culname, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        const string fileName = "textres.xml";

        /// <summary>
        /// Get language definition
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetLanguage(string languagecode, string key)
        {
            return TextResourceProvider.GetResource(GetLanguageByCode(languagecode), fileName, key);
        }

        /// <summary>
        /// Get resource string
        /// </summary>
        /// <param name="ResourceID"></param>
        /// <returns></returns>
        public static string GetResourceString(string ResourceID)
        {
            string resID = string.Empty;
            // The pattern \s* matches zero-length runs too, but replacing those runs with nothing
            // only deletes whitespace. For example, "Add User" becomes "AddUser".
            Regex reg = new Regex(@"\s*");
            resID = reg.Replace(ResourceID, "");
            resID = "VALRITRA.FIC.Client.Modules.UserPermissions." + resID;
            // Every dot is turned into an underscore, including those in the fixed prefix.
            // "AddUser" therefore yields "VALRITRA_FIC_Client_Modules_UserPermissions_AddUser".
            return resID.Replace(".", "_");
        }


        /// <summary>
        /// The default language.
        /// </summary>
        public const string DefaultLanguage = "en-us";

        /// <summary>
        /// Get language by culture code
        /// </summary>
        /// <param name="languagecode"></param>
        /// <returns></returns>
        private static ResourceLanguages GetLanguageByCode(string languagecode)
        {
            // A null languagecode throws a NullReferenceException here, before any fallback is
            // reached.
            if (languagecode.Equals("zh-cn", StringComparison.OrdinalIgnoreCase))
            {
                return ResourceLanguages.Chinese;
            }

            if (languagecode.Equals("fr-fr", StringComparison.OrdinalIgnoreCase))
            {
                return ResourceLanguages.French;
            }

            if (languagecode.Equals(DefaultLanguage, StringComparison.OrdinalIgnoreCase))
            {
                return ResourceLanguages.English;
            }

            if (IsChineseCulture(languagecode))
                return ResourceLanguages.Chinese;

            if (IsFrenchCulture(languagecode))
                return ResourceLanguages.French;

            // Any code not recognized as Chinese or French falls back to English.
            return ResourceLanguages.English;
        }

        /// <summary>
        /// Get Exceptin message
        /// </summary>
        /// <param name="errorcode"></param>
        /// <returns></returns>
        private static string GetExceptionMessage(uint errorcode, string languageCode)
        {
            // The key is the code in eight-digit uppercase hex. For example, 0x65023005 becomes
            // "VALRITRA_Exception_E0X65023005".
            string key = string.Format("VALRITRA_Exception_E0X{0}", errorcode.ToString("X8"));
            return TextResourceProvider.GetResource(GetLanguageByCode(languageCode), fileName, key);
        }

        /// <summary>
        /// Get Exception formatted message
        /// </summary>
        /// <param name="errorcode"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private static string GetExceptionFormatMessage(uint errorcode, string languageCode, System.Collections.IDictionary param)
        {
            return Format(GetExceptionMessage(errorcode, languageCode), param);
        }

        /// <summary>
        /// Get Exception formatted message
        /// </summary>
        /// <param name="errorcode"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string GetExceptionFormatMessage(uint errorcode, string languageCode, object[] param)
        {
            // The call to ToString throws if the resource lookup returns null, so the empty-string
            // check on the next line never sees a null value.
            string strMsg = GetExceptionMessage(errorcode, languageCode).ToString();
            if (string.IsNullOrEmpty(strMsg))
                return strMsg;
            string msg = null;
            try
            {
                // If the text has more placeholders than param supplies, or contains a stray
                // brace, the unformatted resource text is returned instead of the exception being
                // raised.
                msg = string.Format(strMsg, param);
            }
            catch (Exception)
            {
                msg = strMsg;
            }
            return msg;
        }

        /// <summary>
        /// Parse format string replacing "[...]" with dictionary values.
        /// </summary>
        /// <param name="format">
        /// Specifies the string to parse.
        ///
        /// The supplied dictionary "param" is used to replace the "[...]" bracket
        /// occurrences within the string where the contents in the brackets, in upper case, are the key references
        /// to the supplied dictionary values.
        /// <example>
        /// (The text in the brackets is replaced by the context of the item within the
        /// supplied dictionary)
        /// "[tag]World"
        /// # if "Hello " is supplied in the dictionary 
        /// # with "TAG" as the key
        /// would result in:
        /// "Hello World"
        /// </example>
        /// A nested contents referencing key within another existing key is also supported.  For instance:
        /// <example>
        /// "[Key2]!"
        /// # if the dictionary contains {"KEY2","[key1] World"} and {"KEY1","Hello"}
        /// # would result in:
        /// "Hello World!"
        /// </example>
        /// </param>
        /// <param name="param">Specifies the dictionary for reference lookups for which information
        /// is to replace the bracket occurrences.</param>
        /// <returns>The composed string after replacements occurred.</returns>
        private static string Format(string format, System.Collections.IDictionary param)
        {
            if (string.IsNullOrEmpty(format))
            {
                return format;
            }

            string ret = null;

            try
            {
                // This pass with no arguments collapses "{{" and "}}" into single braces. If the
                // text has any real placeholder, Format throws, and the original text is kept.
                ret = string.Format(format, new object[0]);
            }
            catch (Exception)
            {
                ret = format;
            }

            System.Text.StringBuilder sb = null;    // start as null.. Lazy create
            int last = 0;
            int tokenStart = -1;
            int i = 0;

            // Only a '[' that is later closed by ']' starts a token. A repeated '[' restarts the
            // token from the latest one, so in "[a[b]" only "b" is looked up.
            foreach (char c in ret)
            {
                switch (c)
                {
                    case '[':
                        tokenStart = i;
                        break;

                    case ']':
                        if (tokenStart >= 0)
                        {
                            if (sb == null)
                            {
                                sb = new System.Text.StringBuilder();
                            }

                            sb.Append(ret.Substring(last, tokenStart - last));
                            tokenStart++;

                            string tok = ret.Substring(tokenStart, i - tokenStart);
                            // Keys are looked up in upper case, so the dictionary must store
                            // upper-case keys. A key whose value is null throws a
                            // NullReferenceException when ToString is called on it.
                            string replace = param.Contains(tok.ToUpper()) ? param[tok.ToUpper()].ToString() : null;

                            if (replace == null)
                            {
                                sb.Append("<'").Append(tok).Append("' is Unknown>");
                            }
                            else
                            {
                                // The replacement value is expanded again, which allows nesting. A
                                // key whose value refers back to itself recurses until the stack
                                // overflows.
                                sb.Append(Format(replace, param));
                            }

                            tokenStart = -1;
                            last = i + 1;
                        }
                        break;
                }

                ++i;
            }

            // If no token was closed, sb stays null and the text from the brace pass is returned
            // unchanged.
            if (sb != null)
            {
                if (i > last)
                {
                    sb.Append(ret.Substring(last, i - last));
                }

                ret = sb.ToString();
            }

            return ret;
        }

        /// <summary>
        /// You will find the method useful when you meet exceptions
        /// Message of Exception will be returned;
        /// Or, for an exception from the server whose message is a resource key, the message from textres.xml will be returned;
        /// Or, the formatted message from textres.xml will be returned, using the data that Data property of FIException provides;
        /// </summary>
        /// <param name="Ex">exception</param>
        /// <param name="languageCode">language code</param>
        /// <returns>exception content</returns>
        public static string ExceptionFormat(Exception Ex, string languageCode)
        {
            string content = Ex.Message;
            Zenlanix.FIException serverEx = Ex as Zenlanix.FIException;
            if (serverEx != null)
            {
                //According to the exception that reurn from service,if the message string not set in the VALRITRA.FI.Fifrs.Security.Client.Resource.textres.xml,then we manually process the message.For the exception thrown by service,the Message property is set as the string begining with VALRITRA_Exception_,see:FIError.get(uint errorCode)
                if (string.IsNullOrEmpty(serverEx.Message) || serverEx.Message.StartsWith("VALRITRA_Exception_", StringComparison.OrdinalIgnoreCase) || serverEx.Message.StartsWith("Error_VALRITRA", StringComparison.OrdinalIgnoreCase))
                {
                    System.Collections.IDictionary dic = GetExceptionData(serverEx);
                    if (dic != null && dic.Count > 0)
                    {
                        content = GetExceptionFormatMessage(serverEx.ErrorCode, languageCode, dic);
                    }
                    else
                    {
                        content = GetExceptionMessage(serverEx.ErrorCode, languageCode);
                    }
                }
            }
            return content;
        }

        /// <summary>
        /// This method is used to retrieve exception parameters from the exception chain.As the exception catched by client is the exception from WCF service and the Data property that FIException provided is not serized to the client, so we have to search the exception chain to get the value.
        /// </summary>
        /// <param name="ex">Exception object</param>
        /// <returns>Exception parameters</returns>
        private static System.Collections.IDictionary GetExceptionData(Exception ex)
        {
            // The chain is searched from the outer exception inward, and the first non-empty Data
            // dictionary is used. If no exception in the chain has data, the method returns null.
            if (ex.Data.Count > 0)
            {
                return ex.Data;
            }
            else if (ex.InnerException != null)
            {
                return GetExceptionData(ex.InnerException);
            }
            return null;
        }

        /// <summary>
        /// Get system resource
        /// </summary>
        /// <param name="logoNameList">list of logo names</param>
        /// <returns>resource data</returns>
        public static Dictionary<string, Byte[]> GetSystemResourceData(List<string> logoNameList)
        {
            Dictionary<string, Byte[]> retData = new Dictionary<string, Byte[]>();
            if (logoNameList != null && logoNameList.Count > 0)
            {
                Byte[] data = null;
                string nameString = "";
                List<object> nameParams = new List<object>();
                foreach (string logoName in logoNameList)
                {
                    // This builds one placeholder per name. Three names give "{0},{1},{2}", so
                    // each value is passed as a parameter and never concatenated into the SQL.
                    if (string.IsNullOrEmpty(nameString))
                    {
                        nameString = "{" + nameParams.Count + "}";
                    }
                    else
                    {
                        nameString = nameString + ",{" + nameParams.Count + "}";
                    }
                    nameParams.Add(logoName);
                }
                // An empty list skips the query altogether and returns an empty dictionary.
                string strSql = "select * from ResourceData where Name in (" + nameString + ")";
                System.Data.DataTable dt = new Zenlanix.Data.FISqlConnection(FICHostEnvironment.FICDbConnectionString).GetDataTableBySQL(strSql, nameParams.ToArray());
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        // Names are trimmed and compared without regard to case. When the stored
                        // name or the requested list holds duplicates that differ only in case,
                        // the first match is kept.
                        nameString = dr["Name"].ToString().Trim();
                        foreach (string logoName in logoNameList)
                        {
                            if (string.Equals(nameString, logoName, StringComparison.OrdinalIgnoreCase))
                            {
                                if (retData.ContainsKey(logoName))
                                {
                                    break;
                                }
                                // The cast to Byte[] throws an InvalidCastException if the Data
                                // column is DBNull.
                                data = (Byte[])dr["Data"];
                                retData.Add(logoName, data);
                                break;
                            }
                        }
                    }
                }
            }
            return retData;
        }

        /// <summary>
        /// to draw the picture through a stream
        /// </summary>
        /// <param name="srcBuffer">Source Data</param>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        /// <param name="mode">mode--"W,width adjust the width"  "H,height adjust the height"   "Cut,width and height adjust both;no blank is filled;possible cut" </param>
        public static byte[] MakeThumbnail(Byte[] srcBuffer, int width, int height, string mode)
        {
            System.IO.MemoryStream outStream = new System.IO.MemoryStream();
            System.Drawing.Image srcImg = System.Drawing.Image.FromStream(new System.IO.MemoryStream(srcBuffer));
            int towidth = width;
            int toheight = height;

            int x = 0;
            int y = 0;
            int ow = srcImg.Width;
            int oh = srcImg.Height;

            switch (mode)
            {
                case "W"://Specified width, height on a scale of automatically
                    // This keeps the aspect ratio using integer division, which truncates. A
                    // 400x300 source at width 100 gives a height of 75. A source with zero width
                    // throws a DivideByZeroException.
                    toheight = srcImg.Height * width / srcImg.Width;
                    break;
                case "H"://Specified height, width is scaled automatically
                    towidth = srcImg.Width * height / srcImg.Height;
                    break;
                case "Cut": //width and height adjust both;no blank is filled;possible cut
                    // This crops the source to the target's aspect ratio and centers the crop. A
                    // 400x200 source cut to 100x100 uses a 200x200 region starting at x=50.
                    if ((double)srcImg.Width / (double)srcImg.Height > (double)towidth / (double)toheight)
                    {
                        oh = srcImg.Height;
                        ow = srcImg.Height * towidth / toheight;
                        y = 0;
                        x = (srcImg.Width - ow) / 2;
                    }
                    else
                    {
                        ow = srcImg.Width;
                        // This branch takes the ratio from the height parameter, not toheight. The
                        // two are equal in this mode.
                        oh = srcImg.Width * height / towidth;
                        x = 0;
                        y = (srcImg.Height - oh) / 2;
                    }
                    break;
                // "HW", and any mode not listed, stretches the whole source to exactly width by
                // height, which may distort it.
                case "HW":
                    break;
                default:
                    break;
            }

            //create a new Bitmap
            System.Drawing.Image dstImg = new System.Drawing.Bitmap(towidth, toheight);

            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(dstImg);

            //high quality interpolation
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

            //high quality
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //Empty the window, using the specifiedbackground color filled
            g.Clear(System.Drawing.Color.White);

            //Copy a stronghold in the original picture, after adjusting the size of a given location in the display
            g.DrawImage(srcImg, new System.Drawing.Rectangle(0, 0, towidth, toheight),
                new System.Drawing.Rectangle(x, y, ow, oh), System.Drawing.GraphicsUnit.Pixel);

            // A failure to save propagates, but the finally block still disposes the images, the
            // graphics object and the stream.
            try
            {
                //Save the picture in JPEG format, so as not to increase the image file too large
                dstImg.Save(outStream, System.Drawing.Imaging.ImageFormat.Jpeg);//Can adjust this format of pictures
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                srcImg.Dispose();
                dstImg.Dispose();
                g.Dispose();
                outStream.Close();
            }
            if (outStream != null)
            {
                // Because ToArray still works on a closed MemoryStream, it is valid to read the
                // bytes after the finally block has closed the stream.
                return outStream.ToArray();
            }
            else
            {
                return null;
            }
        }
    }
}

/*
 * Compresses and decompresses byte arrays in memory with raw Deflate from System.IO.Compression.
 * Decompress reverses Compress. Both methods catch any failure and rethrow it as a plain Exception
 * whose message starts with the operation name.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 数据压缩类
    /// </summary>
    [Serializable]
    public static class CompressionHelper
    {
        /// <summary>
        /// 压缩数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Compress(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // leaveOpen is true, so closing the deflate stream below flushes its last
                    // block without disposing ms, which is still read after the close.
                    using (DeflateStream deflateStream = new DeflateStream(ms, CompressionMode.Compress, true))
                    {
                        // A null data array throws on data.Length, and that error comes out as the
                        // wrapped "Compress Error" exception.
                        deflateStream.Write(data, 0, data.Length);
                        // Close has to run before ToArray, because the compressed bytes are
                        // complete only once the final block is flushed.
                        deflateStream.Close();

                        return ms.ToArray();
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Compress Error:" + exc.Message, exc);
            }
        }

        /// <summary>
        /// 解压缩数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Decompress(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(data, 0, data.Length);
                    // Rewinding is required, because after the Write the position is at the end
                    // and the deflate stream would read nothing.
                    ms.Position = 0;

                    using (DeflateStream deflateStream = new DeflateStream(ms, CompressionMode.Decompress, true))
                    {
                        using (MemoryStream outputStreami = new MemoryStream())
                        {
                            int byteSize = 1024;          
                            byte[] byteArray = new byte[byteSize];
                            int readCount = 0;

                            do
                            {
                                // Read can return fewer than 1024 bytes, so only readCount bytes
                                // are copied each time, and a return of 0 means the compressed
                                // data is used up.
                                readCount = deflateStream.Read(byteArray, 0, byteSize);
                                if (readCount != 0)
                                {
                                    outputStreami.Write(byteArray, 0, readCount);
                                }
                            }
                            while (readCount != 0);//为0时说明读取完毕

                            return outputStreami.ToArray();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Decompress Error:" + exc.Message);
            }
        }
    }
}

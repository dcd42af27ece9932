/*
 * Checks whether a file extension, given with its leading dot, is in a fixed list of image
 * extensions.
 */
using System;

namespace Zenlanix.Fleet.Services
{
    public static class PublicUtilites
    {
        public static readonly string[] ImageTypes = new string[] { ".jfif", ".jpg", ".jpeg", ".bmp", ".png", ".tiff", ".gif" };

        /// <summary>
        /// Ignores case but not the dot: ".PNG" matches and "png" does not. Null returns false.
        /// </summary>
        public static bool IsImage(string filetype)
        {
            foreach(var s in ImageTypes)
            {
                if (string.Equals(s, filetype, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }

}

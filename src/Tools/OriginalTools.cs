using System;
using System.IO;
using System.Text.RegularExpressions;

namespace DorraBex.Tools
{
    public class OriginalTools
    {
        /// <summary>
        /// The program's own folder, ending in a separator, where its data files lie.
        /// </summary>
        public static string getDocumentDir()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Turns each [img]URL[/img] of a message into an img tag and leaves the rest as it is.
        /// </summary>
        public static string translateImage(string msg)
        {
            return Regex.Replace(msg, @"\[img\](.*?)\[/img\]", "<img src=\"$1\"/>");
        }
    }
}

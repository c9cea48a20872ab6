/*
 * Holds two settable strings, a file name and a folder path, with no logic or checks.
 */
using System.Windows;
using System.Windows.Resources;

namespace GenericGUI
{
    public class GenShell
    {
        //strings for xml loading
        public string LastUsedXMLFileName { get; set; }

        /// <summary>
        /// Starts as null, as does the file name, because the constructor sets neither.
        /// </summary>
        public string LastUsedXMLLoadingFolderPath { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GenShell()
        {
        }
    }
}

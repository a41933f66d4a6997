/*
 * Builds a path to a file in the app's LocalApplicationData folder by combining that folder with
 * the given name.
 */
using System;
using System.IO;

namespace Syvatec.Droid.Utils
{
    class FileAccessHelper
    {
        public static string GetLocalFilePath(string filename)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);            
            return System.IO.Path.Combine(path, filename);
        }
    }
}

using System.IO;
using UnityEngine;

namespace GarviTec.Core.SaveSystem
{
    /// <summary>
    /// Reads and writes text files in Application.persistentDataPath.
    /// </summary>
    public static class FileManager
    {
        public static void WriteToFile(string fileName, string content)
        {
            File.WriteAllText(GetPath(fileName), content);
        }

        /// <summary>
        /// Gives false, and an empty result, when the file does not exist.
        /// </summary>
        public static bool LoadFromFile(string fileName, out string result)
        {
            string path = GetPath(fileName);
            if (!File.Exists(path))
            {
                result = "";
                return false;
            }

            result = File.ReadAllText(path);
            return true;
        }

        public static bool FileExists(string fileName)
        {
            return File.Exists(GetPath(fileName));
        }

        private static string GetPath(string fileName)
        {
            return Path.Combine(Application.persistentDataPath, fileName);
        }
    }
}

/*
 * Provides file and process helpers that log failures to the Unity console instead of throwing, so
 * callers get no result or status back. CleanDirectory empties a folder but keeps the folder
 * itself. RunPythonScript runs a script through the "python" command, blocks until the script
 * exits, and logs its stdout as a message and any stderr as an error.
 */
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System;
using System.Diagnostics;
using GarviTec.Core.Events;

namespace GarviTec.Core.GameData.Addressables.Utility
{
    public static class AddressablesUtility
    {
        public const string PythonScriptPath = "Assets/Core/Scripts/Editor/Game_Data/Addressables/GitHub/upload_to_github.py";

        /// <summary>
        /// Clean directory content.
        /// </summary>
        /// <param name="directoryPath">Directory to be cleaned.</param>
        public static void CleanDirectory(string directoryPath)
        {
            // A missing directory only logs a warning.
            if (!Directory.Exists(directoryPath))
            {
                UnityEngine.Debug.LogWarning($"Directory does not exist and will not be cleaned: {directoryPath}");
                return;
            }

            // Stops at the first file or folder that cannot be deleted, leaving whatever was
            // already removed gone and the rest in place.
            try
            {
                // Deletes top-level files first, then each subdirectory recursively.
                foreach (var file in Directory.GetFiles(directoryPath))
                {
                    File.Delete(file);
                }

                foreach (var subDir in Directory.GetDirectories(directoryPath))
                {
                    Directory.Delete(subDir, true);
                }

                UnityEngine.Debug.Log($"Directory cleaned successfully: {directoryPath}");
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"Error cleaning directory '{directoryPath}': {ex.Message}");
            }
        }
        /// <summary>
        /// Python wrapper for automated bundle upload to github release asset.
        /// </summary>
        /// <param name="scriptPath">Python script full path.</param>
        /// <param name="arguments">Required arguments for files upload.</param>
        public static void RunPythonScript(string scriptPath, string arguments = "")
        {
            // A relative path is resolved against the process's current directory.
            if (!File.Exists(scriptPath))
            {
                UnityEngine.Debug.LogError($"Python script not found: {scriptPath}");
                return;
            }

            try
            {
                // The script path is quoted so spaces survive, but arguments are appended raw, so
                // callers must quote their own values. For example, "C:/a b/up.py" with "--tag v1"
                // gives "\"C:/a b/up.py\" --tag v1". UseShellExecute must be false for the output
                // streams to be redirected.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "python",
                    Arguments = "\"" + scriptPath + "\" " + arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                // Blocks the calling thread until the script closes stdout, because stdout is read
                // to the end.
                using (Process process = Process.Start(psi))
                {
                    // Stderr is read in the background while stdout is read to the end, so a script
                    // that fills the stderr buffer first cannot block both processes.
                    var errorRead = process.StandardError.ReadToEndAsync();
                    using (StreamReader reader = process.StandardOutput)
                    {
                        string result = reader.ReadToEnd();
                        UnityEngine.Debug.Log($"Python Script Output: {result}");
                    }

                    using (StreamReader errorReader = process.StandardError)
                    {
                        // Result waits for the background stderr read to finish before the text is
                        // logged.
                        string error = errorRead.Result;
                        if (!string.IsNullOrEmpty(error))
                        {
                            UnityEngine.Debug.LogError($"Python Script Error: {error}");
                        }
                    }

                    // The exit code is not checked, so a failing script shows up only through its
                    // stderr text.
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // Also catches a failure to start the process, such as no "python" executable
                // being found.
                UnityEngine.Debug.LogError($"Error executing Python script: {ex.Message}");
            }
        }
    }
}

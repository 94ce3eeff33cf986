/*
 * Writes byte arrays as files, under names the caller gives, into the current directory and
 * records each path. RemoveUnpackedFiles later deletes every recorded file, and the shared
 * Instance keeps that record across calls.
 */
using System.Collections.Generic;
using System.IO;

namespace FwUpdaterCore
{
    /// <summary>
    /// Writes packaged files into the current directory and removes them again.
    /// </summary>
    public class FilePackage
    {
        public static readonly FilePackage Instance = new FilePackage();
        private readonly List<string> m_unpackedFiles = new List<string>();

        public void UnpackFwFile(byte[] bytes, string name)
        {
            // The same name given twice overwrites the file and records the path twice.
            string path = Path.Combine(Directory.GetCurrentDirectory(), name);
            File.WriteAllBytes(path, bytes);
            m_unpackedFiles.Add(path);
        }

        public void RemoveUnpackedFiles()
        {
            foreach (var path in m_unpackedFiles)
            {
                File.Delete(path);
            }
            m_unpackedFiles.Clear();
        }
    }
}

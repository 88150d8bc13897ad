using CsvHelper.Configuration;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Transactions;
using Microsoft.Win32.SafeHandles;

namespace CyneTra.Core.Utl
{
    /// <summary>
    /// An Unility Class for handling IO operations
    /// This is a Valid Utility Class which will be used to do all of the common IO operations such as:
    /// 1. Export to CSV
    /// 2. Write List to CSV File
    /// 3. Delete File
    /// 4. Copy Folder
    /// 5. Check if Folder can be deleted
    /// 6. Check if Folder is empty
    /// 
    /// </summary>
    public class IOUtl
    {
        /// <summary>
        /// CreateFileW, used here only to get a handle that GetFinalPathNameByHandleW can resolve.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle OpenCopyPath(string path, uint access, uint share, nint security,
            uint creation, uint flags, nint template);

        [DllImport("kernel32.dll", EntryPoint = "GetFinalPathNameByHandleW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetCopyFinalPath(SafeFileHandle handle, StringBuilder path, uint capacity, uint flags);

        /*!
        * @brief Write Data to CSV
        * @details This Function writes data to a CSV file, the Data is in the form of a list of objects
        * the list is then written to the CSV file using the CsvHelper Library (CsvHelper)
        * @param pData The List/Enumerable Collection of Objects to be written to the CSV
        * @param csvFile The CSV File to write the data to
        * @note the Output is a valid csv file and can be opened in Excel as so
        * $Date  16 JAN 2025  
        */
        public static bool ExportToCsv(IEnumerable<Object> pData, string csvFile)
        {
            // A null input returns false. An existing file is overwritten, and the invariant
            // culture keeps number formats independent of the machine, e.g. 1.5 never becomes 1,5.
            if (pData is null) return false;

            using (StreamWriter writer = new StreamWriter(csvFile))
            using (var writerCsv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
            {
                writerCsv.WriteRecords(pData);
            }

            return true;
        }

        /*!
        * @brief Write Data List to CSV File
        * @details This Function writes data to a CSV file, the Data is in the form of a list of objects
        * the list is then written to the CSV file using the StringBuilder Class
        * @param modelInput The List of Objects to be written to the CSV
        * @param csvFile The CSV File to write the data to
        * @note the Output is a valid csv file and can be opened in Excel as so
        * $Date  16 JAN 2025  
        */
        public static bool WriteListToCSVFile(IEnumerable<Object> modelInput, string csvFile)
        {
            // A null input returns false. An empty sequence makes First() throw. Columns come from
            // the first item's runtime type, so every item must expose the same properties. A null
            // property value is written as an empty field.
            if (modelInput is null) return false;
            //The table is "dynamically typed", and we will use an Object to act as T, we will always know what type the object is
            string row = "";

            //Get a Property Item from the collection, the most basic Item Available
            PropertyInfo[] properties = modelInput.First().GetType().GetProperties();

            // Write header
            row = string.Join(",", properties.Select(prop => prop.Name));

            // Write records
            StringBuilder csv = new StringBuilder();
            csv.AppendLine(row);
            foreach (var entityObject in modelInput)
            {
                row = string.Join(",", properties.Select(prop => CsvField((prop.GetValue(entityObject) ?? "").ToString())));
                csv.AppendLine(row);
            }

            File.WriteAllText(csvFile, csv.ToString());

            return true;
        }

        /// <summary>
        /// Quotes a field that holds a comma, quote or line break, doubling any inner quotes.
        /// </summary>
        private static string CsvField(string value) =>
            value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

        /*!
         * @brief Delete the csv File if it exists
         * @details This Function checks if the file exists, if it does, it deletes the file
         * @param sFile The File to be deleted'
         * @date  16 JAN 2025
         */
        public static void DeleteFile(string sFile)
        {
            // A missing file is a no-op. Any failure to delete is ignored, so the file may still
            // exist after the call.
            if (!File.Exists(sFile)) return;

            try
            {
                File.Delete(sFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts outside any file geodatabase, so lock files are copied until a .gdb folder is
        /// entered.
        /// </summary>
        public static void CopyFolder(string sourcePath, string targetPath, string sExcludeFolder = "")
        {
            CopyFolder(sourcePath, targetPath, sExcludeFolder, false);
        }

        /// <summary>
        /// True for __pycache__ or for a prefix followed by exactly 32 hex digits. For example,
        /// ".write-0123456789abcdef0123456789abcdef" is skipped but ".write-tmp" is copied.
        /// </summary>
        public static bool IsNotebookCopyTransient(string entryName) =>
            entryName.Equals("__pycache__", StringComparison.OrdinalIgnoreCase) ||
            new[] { ".write-", ".create-", ".delete-" }.Any(prefix =>
                entryName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                Guid.TryParseExact(entryName.Substring(prefix.Length), "N", out var suffix) &&
                suffix.ToString("N").Equals(entryName.Substring(prefix.Length), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Copy a project directory and replace installed library directories only after the complete copy
        /// has reached its staged destination. Each method/tool install preserves its existing destination
        /// under its `.backup-{guid}` path until success cleanup.
        /// </summary>
        /// <remarks>Callers must stop active uses of the existing project directory before calling this
        /// method. Destination paths (including method/tool install destinations) must be unused by other
        /// active writers for the duration of the copy; the source and destination themselves must not be
        /// used by other processes during the copy/replacement.</remarks>
        public static void CopyFolder(string sourcePath, string targetPath, string sExcludeFolder,
            IReadOnlyCollection<string> preservedProgramRoots)
        {
            // An empty collection is allowed and means no program roots are registered.
            if (preservedProgramRoots is null) throw new ArgumentNullException(nameof(preservedProgramRoots));

            // Full paths with the trailing separator trimmed, so "C:\P\" and "C:\P" compare equal
            // in PathIsWithin.
            string source = Path.TrimEndingDirectorySeparator(Path.GetFullPath(sourcePath));
            string target = Path.TrimEndingDirectorySeparator(Path.GetFullPath(targetPath));
            string notebookSource = Path.Combine(source, "Automation", "Notebooks");
            // Rejects overlap in either direction. Otherwise the walk could enumerate its own
            // output, or the copy could write into the source.
            if (PathIsWithin(target, source) || PathIsWithin(source, target))
                throw new IOException($"Project copy source and destination overlap: {target}");
            // Every existing ancestor of the source must be reachable by its real name, not a
            // short alias. Otherwise a name-based comparison could miss an overlap.
            for (string ancestor = source; !string.IsNullOrEmpty(ancestor); ancestor = Path.GetDirectoryName(ancestor))
                ValidateExactPathCase(ancestor);
            // Repeats the overlap test on resolved paths, so a junction or link that points source
            // and target at each other is also caught.
            string resolvedSource = ResolvedCopyPath(source);
            string resolvedTarget = ResolvedCopyPath(target);
            if (PathIsWithin(resolvedTarget, resolvedSource) || PathIsWithin(resolvedSource, resolvedTarget))
                throw new IOException($"Project copy source and destination overlap: {target}");

            // Each registered root must exist and lie strictly inside the source. The source
            // itself is rejected.
            var preservedRoots = preservedProgramRoots
                .Select(p => Path.TrimEndingDirectorySeparator(Path.GetFullPath(p))).ToArray();
            foreach (string root in preservedRoots)
                if (root.Equals(source, StringComparison.OrdinalIgnoreCase) ||
                    !PathIsWithin(root, source) || !Directory.Exists(root))
                    throw new IOException($"Invalid registered program root for project copy: {root}");
            ValidateProjectCopyDestination(target);

            // Staging and backup paths sit beside each destination library with a fresh suffix,
            // e.g. "...\Automation\Scripts.copy-" plus 32 hex digits. A rename between them stays
            // within one folder.
            var libraries = new[] { "Scripts", "Notebooks" }.Select(name =>
            {
                string destination = Path.Combine(target, "Automation", name);
                return (Source: Path.Combine(source, "Automation", name), Destination: destination,
                    Staging: destination + ".copy-" + Guid.NewGuid().ToString("N"),
                    Backup: destination + ".backup-" + Guid.NewGuid().ToString("N"));
            }).ToArray();
            foreach (var library in libraries)
            {
                // A file where a library directory is expected aborts before anything is copied.
                if (File.Exists(library.Source))
                    throw new IOException($"Invalid project library directory: {library.Source}");
                ValidateProjectCopyDestination(library.Destination);
                // Validates every entry of the installed library before it is moved. An explicit
                // stack avoids recursion depth limits on deep trees.
                if (Directory.Exists(library.Destination))
                {
                    var pending = new Stack<string>();
                    pending.Push(library.Destination);
                    while (pending.Count != 0)
                    {
                        string validateDirectory = pending.Pop();
                        ValidateProjectCopyDestination(validateDirectory);
                        foreach (string validateEntry in Directory.EnumerateFileSystemEntries(validateDirectory))
                        {
                            ValidateProjectCopyDestination(validateEntry);
                            if (Directory.Exists(validateEntry)) pending.Push(validateEntry);
                        }
                    }
                }
                // A leftover temporary path aborts before any copying, so cleanup never touches
                // data from another run.
                if (Directory.Exists(library.Staging) || File.Exists(library.Staging) || Directory.Exists(library.Backup) || File.Exists(library.Backup))
                    throw new IOException("Project-copy temporary path already exists.");
            }
            var preservationFailures = new List<Exception>();
            try
            {
                // Tuple fields: fileGeodatabase is inherited by children, and libraryRoot is true
                // only for the top-level folder.
                var pending = new Stack<(string source, string target, bool fileGeodatabase, bool libraryRoot)>();
                pending.Push((source, target, false, true));
                while (pending.Count != 0)
                {
                    var folder = pending.Pop();
                    ValidateProjectCopyDestination(folder.target);
                    // Inside a registered program root a .gdb name does not enable lock-file
                    // skipping, and the flag passed to children is cleared.
                    bool isProgramRoot = preservedRoots.Any(root => PathIsWithin(folder.source, root));
                    bool isNotebookArtifact = PathIsWithin(folder.source, notebookSource);
                    bool fileGeodatabase = !isProgramRoot && (folder.fileGeodatabase ||
                        new DirectoryInfo(folder.source).Name.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase));
                    Directory.CreateDirectory(folder.target);
                    foreach (string file in Directory.EnumerateFiles(folder.source))
                    {
                        string name = Path.GetFileName(file);
                        if (isNotebookArtifact && IsNotebookCopyTransient(name)) continue;
                        if (fileGeodatabase && name.EndsWith(".lock", StringComparison.OrdinalIgnoreCase)) continue;
                        // In replacement mode, skip Model.gdb to preserve the existing model database
                        // when upgrading the application code.
                        if (folder.libraryRoot && !string.IsNullOrEmpty(sExcludeFolder) &&
                            name.Equals("Model.gdb", StringComparison.OrdinalIgnoreCase)) continue;
                        string destinationFile = Path.Combine(folder.target, name);
                        ValidateProjectCopyDestination(destinationFile);
                        File.Copy(file, destinationFile, true);
                    }

                    foreach (string directory in Directory.EnumerateDirectories(folder.source))
                    {
                        if (isNotebookArtifact && IsNotebookCopyTransient(Path.GetFileName(directory))) continue;
                        if (folder.libraryRoot && !string.IsNullOrEmpty(sExcludeFolder) &&
                            Path.GetFileName(directory).Equals("Model.gdb", StringComparison.OrdinalIgnoreCase)) continue;
                        // A library source folder is copied into its staging path, so the live
                        // library is untouched until the install step. No match yields a default
                        // tuple whose null Staging falls through to the normal target.
                        string childTarget = libraries.FirstOrDefault(entry =>
                            directory.Equals(entry.Source, StringComparison.OrdinalIgnoreCase)).Staging ??
                            Path.Combine(folder.target, Path.GetFileName(directory));
                        pending.Push((directory, childTarget, fileGeodatabase, false));
                    }
                }

                // Install only the entirely copied libraries. Preserved program roots in nested paths
                // have not been copied or overwritten and therefore remain untouched.
                foreach (var library in libraries)
                {
                    ValidateProjectCopyDestination(library.Destination);
                    bool originalIsDirectory = Directory.Exists(library.Destination);
                    bool originalIsFile = File.Exists(library.Destination);
                    // The existing destination is moved aside first. If the source had no such
                    // library, no staging exists and the old library is only removed.
                    if (originalIsDirectory) Directory.Move(library.Destination, library.Backup);
                    else if (originalIsFile) File.Move(library.Destination, library.Backup);
                    try
                    {
                        if (Directory.Exists(library.Staging))
                            Directory.Move(library.Staging, library.Destination);
                    }
                    catch
                    {
                        // Restore even if this library's staging directory is missing (possible after
                        // a failed/ignored earlier cleanup). The original method remains usable.
                        if (originalIsDirectory) Directory.Move(library.Backup, library.Destination);
                        else if (originalIsFile) File.Move(library.Backup, library.Destination);
                        // Rethrown so the outer catch records the failure after the original has
                        // been put back.
                        throw;
                    }
                    // The copy has been installed. Cleanup failures must not be reported as an
                    // interrupted project copy or attempt to restore from an absent backup.
                    try { CleanupProjectCopyBackup(library.Backup, libraries, target); }
                    catch (Exception ex) { Debug.WriteLine($"Could not remove project copy backup {library.Backup}: {ex.Message}"); }
                }
            }
            catch (Exception ex)
            {
                // Failures are collected rather than thrown, so the staging cleanup below still
                // runs and all errors are reported together.
                preservationFailures.Add(ex);
            }
            finally
            {
                foreach (var library in libraries)
                {
                    // Always runs. After a successful install the staging path no longer exists,
                    // and cleanup skips missing paths.
                    try { CleanupProjectCopyBackup(library.Staging, libraries, target); }
                    catch (Exception ex) { preservationFailures.Add(ex); }
                }
            }
            if (preservationFailures.Count != 0)
            {
                // Lists only temporary paths that still exist, so the message points at data that
                // can be recovered.
                string[] recoveryPaths = libraries.SelectMany(library => new[] { library.Staging, library.Backup })
                    .Where(path => Directory.Exists(path) || File.Exists(path)).ToArray();
                // A single failure becomes the inner exception; several are wrapped in an
                // AggregateException.
                throw new IOException(
                    $"Project copy did not complete. The destination may contain partial data: {target}" +
                    (recoveryPaths.Length == 0 ? "" : $". Retained staging or recovery paths: {string.Join(", ", recoveryPaths)}") +
                    $". {preservationFailures[0].Message}", preservationFailures.Count == 1
                        ? preservationFailures[0] : new AggregateException(preservationFailures));
            }
        }

        /// <summary>
        /// Resolves the nearest existing ancestor to its final path, then re-appends the missing
        /// names. For example, for "D:\Out\New\Proj" where only "D:\Out" exists, it resolves
        /// "D:\Out" and appends "New" and "Proj".
        /// </summary>
        private static string ResolvedCopyPath(string path)
        {
            var missing = new Stack<string>();
            string existing = path;
            while (true)
            {
                try { _ = File.GetAttributes(existing); break; }
                catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
                {
                    missing.Push(Path.GetFileName(existing));
                    existing = Path.GetDirectoryName(existing) ??
                        throw new IOException($"Project copy path has no existing parent: {path}");
                }
            }
            // The \\?\ prefix lifts the short path length limit. A UNC path "\\host\share" becomes
            // "\\?\UNC\host\share".
            string longExisting = existing.StartsWith(@"\\?\", StringComparison.Ordinal) ? existing :
                existing.StartsWith(@"\\", StringComparison.Ordinal) ? @"\\?\UNC\" + existing[2..] : @"\\?\" + existing;
            // Zero access is enough to query the path. Share 7 allows read, write and delete by
            // others, 3 is OPEN_EXISTING, and 0x02000000 is the backup-semantics flag that lets a
            // directory be opened.
            using var handle = OpenCopyPath(longExisting, 0, 7, IntPtr.Zero, 3, 0x02000000, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new IOException($"Could not resolve project copy path: {path}", new Win32Exception(Marshal.GetLastWin32Error()));
            var builder = new StringBuilder(512);
            uint length;
            // Flag 2 requests the NT volume name, used for both paths so they compare alike. When
            // the buffer is too small the call returns the size needed, so the loop grows the
            // buffer and retries.
            while ((length = GetCopyFinalPath(handle, builder, (uint)builder.Capacity, 2)) >= builder.Capacity)
                builder.EnsureCapacity(checked((int)length + 1));
            // A zero length means the call failed.
            if (length == 0)
                throw new IOException($"Could not resolve project copy path: {path}", new Win32Exception(Marshal.GetLastWin32Error()));
            string resolved = builder.ToString().TrimEnd(Path.DirectorySeparatorChar);
            while (missing.Count != 0) resolved = Path.Combine(resolved, missing.Pop());
            return resolved;
        }

        /// <summary>
        /// Lexical and case-insensitive. A path counts as within itself, and the appended separator
        /// keeps "C:\Proj2" from matching "C:\Proj".
        /// </summary>
        internal static bool PathIsWithin(string path, string parent) => path.Equals(parent, StringComparison.OrdinalIgnoreCase) ||
            path.StartsWith(Path.EndsInDirectorySeparator(parent) ? parent : parent + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Enumerates the parent by name and requires the returned entry to carry the same name. A
        /// path with no parent, such as a drive root, passes.
        /// </summary>
        internal static void ValidateExactPathCase(string path)
        {
            string? parent = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(parent)) return;
            string name = Path.GetFileName(path);
            if (!Directory.EnumerateFileSystemEntries(parent, name).Any(entry => Path.GetFileName(entry).Equals(name, StringComparison.OrdinalIgnoreCase)))
                throw new IOException("Project copy requires the full, unaliased directory name: " + path);
        }

        /// <summary>
        /// Checks only ancestors that exist, so a destination that has not been created yet still
        /// passes.
        /// </summary>
        internal static void ValidateProjectCopyDestination(string path)
        {
            for (string ancestor = path; !string.IsNullOrEmpty(ancestor); ancestor = Path.GetDirectoryName(ancestor))
            {
                try { _ = File.GetAttributes(ancestor); ValidateExactPathCase(ancestor); }
                catch (FileNotFoundException) { }
                catch (DirectoryNotFoundException) { }
            }
        }

        /// <summary>
        /// Deletes only a staging or backup path from this run that lies inside the target. Any
        /// other path throws before anything is removed.
        /// </summary>
        private static void CleanupProjectCopyBackup(string path,
            (string Source, string Destination, string Staging, string Backup)[] libraries, string target)
        {
            if (!libraries.Any(library => path == library.Staging || path == library.Backup) || !PathIsWithin(path, target))
                throw new IOException("Invalid project-copy temporary path: " + path);
            var pending = new Stack<(string path, bool finishDirectory)>();
            pending.Push((path, false));
            while (pending.Count != 0)
            {
                var item = pending.Pop();
                ValidateProjectCopyDestination(item.path);
                FileAttributes attributes;
                try { attributes = File.GetAttributes(item.path); }
                catch (FileNotFoundException) { continue; }
                catch (DirectoryNotFoundException) { continue; }
                // A reparse point is removed itself and never descended into, so the contents it
                // links to are left in place.
                if ((attributes & FileAttributes.ReparsePoint) != 0)
                {
                    if ((attributes & FileAttributes.Directory) != 0)
                        Directory.Delete(item.path, false);
                    else File.Delete(item.path);
                }
                else if ((attributes & FileAttributes.Directory) == 0)
                    File.Delete(item.path);
                else if (item.finishDirectory) Directory.Delete(item.path, false);
                else
                {
                    // The directory is pushed again before its entries, so the entries pop first
                    // and the directory is empty when it is deleted non-recursively.
                    pending.Push((item.path, true));
                    foreach (string entry in Directory.EnumerateFileSystemEntries(item.path))
                        pending.Push((entry, false));
                }
            }
        }

        /// <summary>
        /// Recursive plain copy with no staging, overlap checks or backups. Existing files are
        /// overwritten.
        /// </summary>
        private static void CopyFolder(string sourcePath, string targetPath, string sExcludeFolder,
            bool sourceIsWithinFileGeodatabase)
        {
            // Lock files inside a file geodatabase belong to running processes and may vanish
            // mid-copy, so they are skipped for file geodatabases only.
            bool isFileGeodatabase = sourceIsWithinFileGeodatabase ||
                new DirectoryInfo(sourcePath).Name.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase);
            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }

            // Copy files in the current folder
            string[] files = Directory.GetFiles(sourcePath);
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                if (isFileGeodatabase && fileName.EndsWith(".lock", StringComparison.OrdinalIgnoreCase))
                {
                    continue; // Skip lock files
                }

                //If the directory is to be excluded, and is part of the exclusion list, skip the copy
                if (!string.IsNullOrEmpty(sExcludeFolder))
                {
                    if (fileName.Equals("Model.gdb", StringComparison.OrdinalIgnoreCase))
                    {
                        continue; // Skip copying the file if it's in the exclusion list
                    }
                }

                string destinationFile = Path.Combine(targetPath, fileName);
                File.Copy(file, destinationFile, true); // Overwrite existing files
            }

            // Recursively copy subfolders
            string[] subfolders = Directory.GetDirectories(sourcePath);
            foreach (string subfolder in subfolders)
            {
                string subfolderName = Path.GetFileName(subfolder);
                if (!string.IsNullOrEmpty(sExcludeFolder) &&
                    subfolderName.Equals("Model.gdb", StringComparison.OrdinalIgnoreCase))
                {
                    continue; // Skip copying the geodatabase folder if it's in the exclusion list
                }
                string destinationSubfolder = Path.Combine(targetPath, subfolderName);
                // Children receive an empty exclusion and the inherited geodatabase state.
                CopyFolder(subfolder, destinationSubfolder, "", isFileGeodatabase);
            }
        }

        /*!
         * @brief check if the folder can be deleted
         * @details This Function checks that the folder exists, is not read-only and holds no locked files
         * @return  true if it can be deleted, false if not
         * @param sFolder the folder to be checked
         * @date  16 JAN 2025
         */
        public static bool CanDeleteFolder(string sFolder)
        {
            // Only files directly in the folder are test-opened; subfolders are not checked.
            DirectoryInfo directory = new DirectoryInfo(sFolder);

            // Check that directory exists and is not read-only.
            if (directory.Exists == false ||
                (directory.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                System.Diagnostics.Debug.WriteLine("Unable to delete the folder. Reason:\n" +
                                "\tThe folder either does not exist or is a read-only folder.");
                return false;
            }

            // Check if there are any locked files.
            var files = directory.GetFiles();
            foreach (var file in files)
            {
                try
                {
                    // Opening with FileShare.None fails while another handle to the file is open.
                    using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    { }
                }
                catch (IOException)
                {
                    System.Diagnostics.Debug.WriteLine("Unable to delete the folder. Reason:\n" +
                        "\tAt least one file inside it is in use or is read-only. Example: " + file.Name);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This function will confirm if the folder is empty or not
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsFolderEmpty(string path)
        {
            // Throws if the folder does not exist. Hidden entries count as content.
            string[] fileSystemEntries = Directory.GetFileSystemEntries(path);
            return fileSystemEntries.Length == 0;
        }

        /// <summary>
        /// Method to returns a key's value from a local .ini file
        /// </summary>
        /// <param name="filePath">Path to the INI file</param>
        /// <param name="section">Section on the INI file to look from</param>
        /// <param name="key">Target key on the INI section</param>
        /// <returns>Key value or empty string if the value was not found</returns>
        public static string GetIniValue(string filePath, string section, string key)
        {
            // Returns the first match. Section and key names compare case-insensitively, and the
            // line is split at the first '=' only, so "Path = a=b" yields "a=b". A missing file
            // throws.
            string[] lines = File.ReadAllLines(filePath);
            bool isInSection = false;

            foreach (string line in lines)
            {
                string trimmedLine = line.Trim();
                if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                {
                    // Check if the section name matches
                    isInSection = trimmedLine.Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase);
                }
                else if (isInSection && trimmedLine.Contains("="))
                {
                    string[] parts = trimmedLine.Split(new char[] { '=' }, 2);
                    if (parts[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return parts[1].Trim(); // Return the value part
                    }
                }
            }

            return string.Empty; // Return an empty string if the key is not found
        }
    }
}

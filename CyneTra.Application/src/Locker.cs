/*
 * Marks a file as being edited by writing the current user name to a sibling file named after it
 * with ".lock" appended. It can read that name back, and deletes the sibling file to unlock.
 */
using System;
using System.IO;

namespace CyneTra.Application
{
    public class Locker
    {
        /// <summary>
        /// Returns false only for an IOException; other exceptions, such as access denied, are not
        /// caught here.
        /// </summary>
        public static bool LockFileForEditing(string filePath)
        {
            string lockFilePath = filePath + ".lock";

            try
            {
                File.WriteAllText(lockFilePath, Environment.UserName); // store username
                
                return true;
            }
            catch (IOException)
            {
                // File is locked by another process
                return false;
            }
        }

        /// <summary>
        /// Returns null when no lock file exists; otherwise returns the whole text of the lock
        /// file.
        /// </summary>
        public static string GetLockingUser(string filePath)
        {
            string lockFile = filePath + ".lock";
            if (File.Exists(lockFile))
            {
                return File.ReadAllText(lockFile);
            }
            return null;
        }

        public static void UnlockFile(string filePath)
        {
            string lockFilePath = filePath + ".lock";
            // Any error while deleting is swallowed, so a lock file that cannot be deleted stays
            // in place without notice.
            try
            {
                if (File.Exists(lockFilePath))
                {
                    File.Delete(lockFilePath);
                }
            }
            catch
            {

            }
        }
    }
}

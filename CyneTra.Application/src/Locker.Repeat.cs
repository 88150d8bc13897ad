using System;
using System.IO;
using System.Security.Cryptography;

namespace CyneTra.Application
{
    public class Locker
    {
        /// <summary>
        /// Lock the file by creating lock file and write the user.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool LockFileForEditing(string filePath)
        {
            // The lock is a sibling file named after the target plus ".lock", holding the Windows
            // user name.
            string lockFile = filePath + ".lock";

            try
            {
                // WriteAllText overwrites an existing lock, so this takes the lock even if another
                // user already holds it; check GetLockingUser first.
                File.WriteAllText(lockFile, System.Environment.UserName);
                return true;
            }
            catch (IOException)
            {
                // Only IOException is caught; access-denied errors still reach the caller.
                return false;
            }
        }

        /// <summary>
        /// //get the user who is locking the given file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetLockingUser(string filePath)
        {
            string lockFile = filePath + ".lock";

            if(File.Exists(lockFile))
            {
                var user = File.ReadAllText(lockFile);
                return user;
            }
            // Null means no lock file exists.
            return null;
        }

        /// <summary>
        /// unlock the given file by deleting
        /// </summary>
        /// <param name="filePath"></param>
        public static void UnlockFile(string filePath)
        {
            try
            {
                // Deletes the lock whoever wrote it; any failure is silently ignored.
                string lockFile = filePath + ".lock";
                if (File.Exists(lockFile))
                {
                    File.Delete(lockFile);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

/*
 * Static file-system helpers: a buffered file copy, a routine that adds an inherited Modify
 * permission for the Authenticated Users group to a folder's access control list, and a workbook
 * loader that checks its path before handing it to a reader. The permission routine throws when a
 * precondition fails, but returns false when the access-control work fails.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace TextBoxBehaviors
{
    internal static class FileHelper
    {
        public static void CopyFile(string origin, string destination)
        {
            // FileShare.ReadWrite lets the copy go ahead while another process has the source open
            // for writing, and FileMode.Create creates or truncates the destination.
            using (var stream = new FileStream(origin, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var destStream = new FileStream(destination, FileMode.Create))
            {
                var buffer = new byte[65536];
                int read;
                // Read returns 0 only at end of stream, and writing exactly read bytes keeps a
                // short final chunk clean: a 70,000-byte file copies as 65,536 bytes, then 4,464.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    destStream.Write(buffer, 0, read);
            }
        }

        public static bool GrantModifyToAuthenticatedUsers(string folder)
        {
            // These checks throw rather than return false, so callers can tell bad preconditions
            // from access-control failures.
            if (!InputHelper.IsRunningAsAdmin()) throw new Exception("Not running as administrator. Needs to run as administrator.");
            if (!Directory.Exists(folder)) throw new Exception("Folder doesn't exist.");

            try
            {
                var authenticatedSID = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);

                // 2. Get DirectoryInfo object
                var directoryInfo = new DirectoryInfo(folder);
                // 3. It's container where we can have sub-folders
                var directorySecurity = directoryInfo.GetAccessControl();


                // The rule grants Modify on this folder itself, and the subfolders and files
                // beneath it inherit it.
                var accessRule = new FileSystemAccessRule(
                    authenticatedSID,
                    FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);


                // Add merges the rule into the in-memory descriptor, and nothing reaches the
                // folder until SetAccessControl runs.
                directorySecurity.ModifyAccessRule(AccessControlModification.Add, accessRule, out var modified);
                directoryInfo.SetAccessControl(directorySecurity);
                return true;
            }
            catch
            {
                // An exception from the SID lookup, the ACL read or the ACL write lands here.
                return false;
            }
        }

        public static bool LoadExcelData(string excelPath)
        {
            if (string.IsNullOrWhiteSpace(excelPath)) throw new Exception("Excel path could not be determined.");
            if (!File.Exists(excelPath)) throw new Exception("Excel path is incorrect.");
            // The reader's result is returned unchanged.
            return new AppSupport.ExcelWorkbookReader(excelPath).method_0();
        }
    }
}

// Stand-in for the maker's ProjectWise wrappers (ODOTPWWrappers.dll over Bentley ProjectWise),
// a document-management host with sign-in that this machine lacks.
// The datasource is the local folder named by the environment variable PW_DATASOURCE: it is one project (id 1),
// its files are the documents, and a document's id is its place in the folder's sorted file list, from 1.
// Setting 171, the working directory, is a folder under the temp path.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ODOTPWWrappers
{
    public static class PWConstants
    {
        public static readonly IntPtr IDOK = new IntPtr(1);
    }

    public static class PWWrappers
    {
        private static readonly IntPtr IDCANCEL = new IntPtr(2);
        private static bool loggedIn = false;

        [StructLayout(LayoutKind.Sequential)]
        public struct AADOC_ITEM
        {
            public int lProjectId;
            public int lDocumentId;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AADOCSELECT_ITEM
        {
            public int lProjectId;
            public int lDocumentId;
        }

        internal static string[] getDocuments()
        {
            string dataSource = Environment.GetEnvironmentVariable("PW_DATASOURCE");
            if (string.IsNullOrEmpty(dataSource) || !Directory.Exists(dataSource))
                return null;
            string[] files = Directory.GetFiles(Path.GetFullPath(dataSource));
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        // The file of a document, or null for an unknown id.
        internal static string getDocument(int projectId, int documentId)
        {
            string[] files = getDocuments();
            if (files == null || projectId != 1 || documentId < 1 || documentId > files.Length)
                return null;
            return files[documentId - 1];
        }

        public static bool aaApi_Initialize(int flags)
        {
            return true;
        }

        public static IntPtr aaApi_LoginDlgExt(IntPtr hWndParent, string title, int flags, StringBuilder dataSource, int dataSourceLength, string user, string password, string schema)
        {
            // This shows no dialog and ignores the datasource, user and password, whereas the
            // ProjectWise login dialog asks for them.
            loggedIn = getDocuments() != null;
            return loggedIn ? PWConstants.IDOK : IDCANCEL;
        }

        // The datasource registers no applications: every document is offered whatever the extension.
        public static int aaApi_GetFExtensionApplication(StringBuilder extension)
        {
            return 0;
        }

        public static int aaApi_SelectDocumentDlg(IntPtr hWndParent, StringBuilder title, int applicationId, ref int projectId, ref int documentId)
        {
            string[] files = getDocuments();
            if (files == null)
                return (int)IDCANCEL;
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = title.ToString();
            dialog.InitialDirectory = Path.GetFullPath(Environment.GetEnvironmentVariable("PW_DATASOURCE"));
            string earlier = getDocument(projectId, documentId);
            if (earlier != null)
                dialog.FileName = Path.GetFileName(earlier);
            if (dialog.ShowDialog() != true)
                return (int)IDCANCEL;
            int index = Array.FindIndex(files, f => string.Equals(f, dialog.FileName, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                return (int)IDCANCEL;
            projectId = 1;
            documentId = index + 1;
            return (int)PWConstants.IDOK;
        }

        public static bool aaApi_GetCurrentSession(ref int session)
        {
            if (loggedIn)
                session = 1;
            return loggedIn;
        }

        public static bool aaApi_SetCurrentSession(uint session)
        {
            return loggedIn && session == 1;
        }

        public static bool aaApi_GetUserStringSetting(int setting, StringBuilder value, int length)
        {
            if (setting != 171)
                return false;
            string workingDirectory = Path.Combine(Path.GetTempPath(), "pw_working");
            Directory.CreateDirectory(workingDirectory);
            value.Append(workingDirectory);
            return true;
        }

        // Copies each listed document into the working directory held in destDir,
        // and leaves the copy's full path there.
        public static int aaApi_CopyOutDocuments(int flags, int count, IntPtr documents, StringBuilder outputPath, StringBuilder destDir, int length)
        {
            string workingDirectory = destDir.ToString();
            int copied = 0;
            for (int i = 0; i < count; i++)
            {
                AADOC_ITEM item = (AADOC_ITEM)Marshal.PtrToStructure(documents + i * Marshal.SizeOf(typeof(AADOC_ITEM)), typeof(AADOC_ITEM));
                string file = getDocument(item.lProjectId, item.lDocumentId);
                if (file == null)
                    continue;
                string copy = Path.Combine(workingDirectory, Path.GetFileName(file));
                File.Copy(file, copy, true);
                destDir.Clear().Append(copy);
                copied++;
            }
            return copied;
        }
    }

    public static class PWHelpers
    {
        public static string getPWDocAddress(int projectId, int documentId)
        {
            string file = PWWrappers.getDocument(projectId, documentId);
            return file == null ? null : "pw:" + file;
        }
    }
}

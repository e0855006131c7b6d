/*
 * Checks a project ZIP archive against the project index workbook it contains, and checks its CAD
 * drawings for reference attachments that are not in the archive. btnSearch_Click picks the
 * archive, either from the document-management store through the aaApi wrappers or from the local
 * disk, and writes the choice into txtZIP. btnVerify_Click copies that text and the current store
 * session into shared globals, then runs workerthread on a separate STA thread. workerthread fills
 * the MyGlobals lists (filesInZIP, colZipInfo, filesinIndex, missingFiles), driving the CAD
 * applications over COM through the setUp/getRefs/UnsetUp methods. It then shows the Results
 * dialog back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ExcelDataReader;
using System.Data;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Diagnostics;
using ODOTPWWrappers;

namespace zipVerifier
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMessageFilter
    {
 
        /// <summary>
        /// Installs this window as the COM message filter for the calling thread; workerthread
        /// calls it on its STA thread so that COM calls into the CAD servers go through the three
        /// IMessageFilter methods below.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IMessageFilter lpMessageFilter, out IMessageFilter lplpMessageFilter);
        
        /// <summary>
        /// Win32 ShowWindow, used only by setUpMS to minimize a CAD application window that this
        /// program started itself.
        /// </summary>
        [DllImport("User32")]
        private static extern int ShowWindow(IntPtr hwnd, int nCmdShow);


        public MainWindow()
        {
            InitializeComponent();
        }

        // We are defining these methods as part of implementing the IMessageFilter interface 

        int IMessageFilter.HandleInComingCall(int dwCallType,
                       IntPtr hTaskCaller, int dwTickCount, IntPtr
                       lpInterfaceInfo)
        {
            // Zero is SERVERCALL_ISHANDLED, so every incoming COM call is accepted.
            return 0;
        }

        int IMessageFilter.RetryRejectedCall(IntPtr hTaskCallee,
                       int dwTickCount, int dwRejectType)
        {
            // A return value of 100 or more tells COM to retry the rejected call after that many
            // milliseconds, so a busy CAD server is retried every second rather than failing the
            // call at once.
            return 1000;
        }

        int IMessageFilter.MessagePending(IntPtr hTaskCallee,
                                    int dwTickCount, int dwPendingType)
        {
            // One is PENDINGMSG_WAITNOPROCESS: while an outgoing COM call waits, pending messages
            // on the thread stay queued and are not dispatched.
            return 1;
        }

        #region MENU ITEMS

        /// <summary>
        /// The three help menu handlers share one pattern: they post an analytics event named after
        /// the menu item, then open the document or dialog. The post is not awaited, so the menu
        /// action does not wait for the HTTP response.
        /// </summary>
        private void MenuItemPDF_Click(object sender, RoutedEventArgs e)
        {
            if (GA.GAMethods.sendAnalyticsCheck())
            {
                HttpContent content = GA.GAMethods.getHTTPvalue(MyGlobals.googleVersion, MyGlobals.googleTrackingID, MyGlobals.googleT, MyGlobals.googleAppStandard, MyGlobals.AppName, MyGlobals.AppVersion, "HelpDoc");
                MyGlobals.client.PostAsync("https://www.google-analytics.com/collect", content).ConfigureAwait(false);
            }
            System.Diagnostics.Process.Start(@"https://downloads.example/pub/Standards/Applications/Docs/ZipVerifier.pdf");
        }

        private void MenuItemVideo_Click(object sender, RoutedEventArgs e)
        {
            if (GA.GAMethods.sendAnalyticsCheck())
            {
                // The last argument is the event label that tells this menu action apart from the
                // others.
                HttpContent content = GA.GAMethods.getHTTPvalue(MyGlobals.googleVersion, MyGlobals.googleTrackingID, MyGlobals.googleT, MyGlobals.googleAppStandard, MyGlobals.AppName, MyGlobals.AppVersion, "HelpVideo");
                MyGlobals.client.PostAsync("https://www.google-analytics.com/collect", content).ConfigureAwait(false);
            }
            System.Diagnostics.Process.Start(@"https://downloads.example/pub/Links/zipVerifier.html");
        }

        /// <summary>
        /// Unlike the two link items, this one blocks on a modal About dialog after logging the
        /// event.
        /// </summary>
        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            if (GA.GAMethods.sendAnalyticsCheck())
            {
                HttpContent content = GA.GAMethods.getHTTPvalue(MyGlobals.googleVersion, MyGlobals.googleTrackingID, MyGlobals.googleT, MyGlobals.googleAppStandard, MyGlobals.AppName, MyGlobals.AppVersion, "AboutDlg");
                MyGlobals.client.PostAsync("https://www.google-analytics.com/collect", content).ConfigureAwait(false);
            }
            About ab = new About();
            ab.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Runs once when the window initializes: it sets the version string that every later
        /// analytics post sends, and it logs the "Open" event.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {

            AssemblyInfo ai = new AssemblyInfo();
            // AppVersion is AppName joined to the assembly version by a dot, for example
            // "zipVerifier.1.2.0.0" if the assembly version is 1.2.0.0.
            MyGlobals.AppVersion = MyGlobals.AppName + "." + ai.AssemblyVersion;

            // now send both open and update
            if (GA.GAMethods.sendAnalyticsCheck())
            {
                HttpContent content = GA.GAMethods.getHTTPvalue(MyGlobals.googleVersion, MyGlobals.googleTrackingID, MyGlobals.googleT, MyGlobals.googleAppStandard, MyGlobals.AppName, MyGlobals.AppVersion, "Open");
                MyGlobals.client.PostAsync("https://www.google-analytics.com/collect", content).ConfigureAwait(false);
            }
            // Verify stays disabled until btnSearch_Click has recorded a selection.
            btnVerify.IsEnabled = false;
        }

        #region Buttons
        /// <summary>
        /// Offers the document-store picker first and falls back to the local file dialog when the
        /// API cannot be initialized, the login fails or the picker is cancelled. It leaves txtZIP
        /// holding either a path or a "pw:project_document" token, which workerthread uses to
        /// choose how to get a local copy.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            string selectedpath = null;
            bool dialogResult = false, isFilePW = false;
            if (MyGlobals.isPWInitialized)
            {

            }
            else
            {
                // The API is initialized only once per process; the flag stays true, so later
                // clicks skip this call.
                MyGlobals.isPWInitialized = PWWrappers.aaApi_Initialize(0);
            }
            if (MyGlobals.isPWInitialized)
            {
                System.Windows.Window w = Window.GetWindow(this);
                System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(w);
                IntPtr hwnd = wih.Handle;

                if (MyGlobals.isPWLogedIn)
                {
                }
                else
                {
                    // The login dialog is shown only until one login succeeds; a failed or
                    // cancelled login leaves the flag false, so the next click asks again.
                    IntPtr lres = PWWrappers.aaApi_LoginDlgExt(hwnd, null, 0, null, 50, null, null, null);
                    if (lres == PWConstants.IDOK)
                    {
                        MyGlobals.isPWLogedIn = true;
                    }
                    else
                    {
                        MyGlobals.isPWLogedIn = false;
                    }
                }

                if (MyGlobals.isPWLogedIn)
                {
                    // Repeats the picker until the user picks an acceptable entry (break) or
                    // cancels (break); picking a non-ZIP entry shows a message and opens the
                    // picker again.
                    while (true)
                    {
                        StringBuilder extensions = new StringBuilder(1024);

                        extensions.Append(".zip");
                        // Looks up the application number registered for the .zip extension, which
                        // is passed to the picker with the other arguments.
                        int zipappNumber = PWWrappers.aaApi_GetFExtensionApplication(extensions);
                        int projGetID = -1, docGetID = -1;
                        // Seeds the picker with the previous selection, if any; a project of -1
                        // leaves both ids at -1, and the document id is used only when the project
                        // id is set.
                        if (MyGlobals.selectedFileProjID != -1)
                        {
                            projGetID = MyGlobals.selectedFileProjID;
                            if (MyGlobals.selectedFileDocID != -1)
                                docGetID = MyGlobals.selectedFileDocID;

                        }
                        StringBuilder dialogTitle = new StringBuilder(1024);
                        dialogTitle.Append("Select Project ZIP File");
                        /* The first parameter is the parent window IDOK ("Open") or IDCANCEL ("Cancel") (main window of your program) eg: IntPtr hProjectWise;*/
                            int lres = PWWrappers.aaApi_SelectDocumentDlg(hwnd,dialogTitle,zipappNumber,ref projGetID,ref docGetID);



                        

                        // Stores the picked ids globally because workerthread reads them when it
                        // copies the document out.
                        if (lres == (int)PWConstants.IDOK)
                        {
                            MyGlobals.selectedFileProjID = projGetID; MyGlobals.selectedFileDocID = docGetID;
                            selectedpath = PWHelpers.getPWDocAddress(MyGlobals.selectedFileProjID, MyGlobals.selectedFileDocID);
                            if (selectedpath == null)
                            {
                                // With no address the entry is encoded as "pw:" plus the project
                                // and document ids, for example "pw:12_345", and the "pw:" prefix
                                // sends workerthread down the copy-out path.
                                txtZIP.Text = "pw:" + MyGlobals.selectedFileProjID.ToString() + "_" + MyGlobals.selectedFileDocID.ToString();
                                dialogResult = true; isFilePW = true;
                                break;
                            }
                            else if (selectedpath.ToUpper().Contains(".ZIP"))
                            {
                                // The ".ZIP" test is a case-insensitive substring match anywhere
                                // in the address, not an extension check.
                                txtZIP.Text = selectedpath;
                                dialogResult = true; isFilePW = true;
                                break;
                            }
                            else
                            {
                                MessageBox.Show("You must select an ZIP file!");
                            }
                        }
                        else
                        {
                            // A cancelled picker leaves dialogResult false, so control falls
                            // through to the local file dialog below.
                            break;
                        }
                    }
                }
            }
            
            // Reached when the store is unavailable, the login failed or the picker was cancelled.
            if (!dialogResult)
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.DefaultExt = ".zip";
                openFileDialog.Filter = "ZIP Files (*.zip)|*.zip";
                openFileDialog.Title = "Select Project ZIP file to verify";
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.RestoreDirectory = true;
                // Show open file dialog box
                Nullable<bool> result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    selectedpath = openFileDialog.FileName;
                    txtZIP.Text = selectedpath;
                    dialogResult = true; isFilePW = true;
                    // Clearing the stored ids means the next store picker opens without a
                    // preselection.
                    MyGlobals.selectedFileProjID = -1;
                    MyGlobals.selectedFileDocID = -1;
                }
                else
                {
                    selectedpath = null;
                    dialogResult = false; isFilePW = false;
                }

            }
            // Enables Verify only when a selection was made and txtZIP no longer holds its
            // placeholder text.
            if (dialogResult && isFilePW)
            {
                if (txtZIP.Text == "ZIP file not selected")
                {
                    btnVerify.IsEnabled = false;
                }
                else
                {
                    btnVerify.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Logs the verify event (labelled by whether the target is a store token), locks the UI,
        /// and hands the work to a background STA thread. The buttons and cursor are restored from
        /// that thread through the dispatcher, either at the end of workerthread or in the catch
        /// block below.
        /// </summary>
        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            if (GA.GAMethods.sendAnalyticsCheck())
            {
                HttpContent content;
                if (txtZIP.Text.Contains("pw:"))
                {
                    content = GA.GAMethods.getHTTPvalue(MyGlobals.googleVersion, MyGlobals.googleTrackingID, MyGlobals.googleT, MyGlobals.googleAppStandard, MyGlobals.AppName, MyGlobals.AppVersion, "VerifyPWZip");
                }
                else
                {
                    content = GA.GAMethods.getHTTPvalue(MyGlobals.googleVersion, MyGlobals.googleTrackingID, MyGlobals.googleT, MyGlobals.googleAppStandard, MyGlobals.AppName, MyGlobals.AppVersion, "VerifyZip");
                }

                MyGlobals.client.PostAsync("https://www.google-analytics.com/collect", content).ConfigureAwait(false);
            }
            // The wait cursor and the disabled buttons stop a second verify or a new selection
            // while the worker is running.
            Mouse.OverrideCursor = Cursors.Wait;
            btnSearch.IsEnabled = false;
            btnVerify.IsEnabled = false;
            // Read on the UI thread because the worker thread must not touch txtZIP directly.
            string dialogValues = txtZIP.Text;
            // Captures the session that is current on the UI thread so that workerthread can make
            // it current on its own thread before the copy-out.
            MyGlobals.gotPWSession = PWWrappers.aaApi_GetCurrentSession(ref MyGlobals.PWHandle);


            //Start task for verify.
            Thread thread = new Thread(() =>
            {
                // Any exception from workerthread ends up here; it is recorded as a result line,
                // and the results are shown so that the UI is not left locked.
                try
                {
                    workerthread(dialogValues);
                }
                catch (Exception ex)
                {
                    // Runs on the worker thread, so it adds to whatever missingFiles list
                    // workerthread last assigned.
                    MyGlobals.missingFiles.Add("Unable to verify " + dialogValues + ":" + Environment.NewLine + ex.Message);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Mouse.OverrideCursor = null;
                        btnSearch.IsEnabled = true;
                        btnVerify.IsEnabled = true;
                        Results rs = new Results();
                        rs.ShowDialog();
                    }
                    ));
                }
            });
            // STA is needed because CoRegisterMessageFilter and the CAD COM servers are used from
            // this thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Resolves the selection to a local ZIP path, then makes one pass over the archive entries
        /// to list them, pull references out of each DGN/DWG entry and extract the index workbook.
        /// Next it reads the seven index sheets, compares indexed paths and drawing references with
        /// the entry list, and shows Results on the UI thread. It reports errors by adding lines to
        /// missingFiles instead of throwing.
        /// </summary>
        private void workerthread(string selectedpath)
        {
            IMessageFilter oldFilter;
            // The filter applies only to this thread; the previous filter is returned but not
            // used.
            CoRegisterMessageFilter(this, out oldFilter);

            // All four shared lists are replaced on each run, so the results show only this
            // verification.
            MyGlobals.filesInZIP = new List<string>();
            MyGlobals.colZipInfo = new List<zipfileinfo>();
            MyGlobals.filesinIndex = new List<string>();
            MyGlobals.missingFiles = new List<string>();

            // A "pw:" token means the document has to be copied out of the store first; any other
            // text is used as a local path as it stands.
            if (selectedpath.Contains("pw:"))
            {
                if (MyGlobals.gotPWSession)
                {
                    PWWrappers.aaApi_SetCurrentSession(System.Convert.ToUInt32(MyGlobals.PWHandle));
                }
                StringBuilder pwWorkPath = new StringBuilder(1024);
                // The copy-out goes to the directory returned by this user setting; if the setting
                // cannot be read, the run stops with a message and a null local path.
                bool wdRes = PWWrappers.aaApi_GetUserStringSetting(171, pwWorkPath, 1024);
                string pwWorkDir = pwWorkPath.ToString();
                if (wdRes)
                {
                    PWWrappers.AADOC_ITEM docItem = new PWWrappers.AADOC_ITEM();
                    docItem.lProjectId = MyGlobals.selectedFileProjID;
                    docItem.lDocumentId = MyGlobals.selectedFileDocID;

                    // The document item is copied into unmanaged memory for the copy-out call and
                    // freed right after it, whatever the result.
                    int iSize = Marshal.SizeOf(typeof(PWWrappers.AADOCSELECT_ITEM));
                    IntPtr pIn = Marshal.AllocHGlobal(iSize);
                    Marshal.StructureToPtr(docItem, pIn, false);

                    StringBuilder opDocPath = new StringBuilder(1024);
                    StringBuilder destDir = new StringBuilder(1024);
                    destDir.Append(pwWorkDir);
                    int pwRes = PWWrappers.aaApi_CopyOutDocuments(0, 1, pIn, opDocPath, destDir, 1024);
                    Marshal.FreeHGlobal(pIn);
                    pIn = IntPtr.Zero;
                    // A nonzero result counts as success and the directory buffer becomes the
                    // local path; zero leaves it null, and the branch below reports that.
                    MyGlobals.localPath = pwRes != 0 ? destDir.ToString() : null;

                }
                else
                {
                    MyGlobals.missingFiles.Add("ProjectWise Working directory not set for current datasource!");
                    MyGlobals.localPath = null;
                }

            }
            else
            {
                MyGlobals.localPath = selectedpath;
            }



            bool isDGN = false, isDWG = false;

            if (MyGlobals.localPath == null)
            {
                // The generic "not found" line is added only when no earlier message (such as the
                // working-directory error) explains the failure.
                if (MyGlobals.missingFiles.Count() < 1)
                    MyGlobals.missingFiles.Add("Zip file " + selectedpath + " not found!");

                // Early-exit path: it restores the UI and shows the results without opening any
                // archive.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;
                    btnSearch.IsEnabled = true;
                    btnVerify.IsEnabled = true;
                    Results rs = new Results();
                    rs.ShowDialog();
                }
                ));

            }
            else
            {
                // Temporary copies of drawings and the index workbook are extracted next to the
                // ZIP, into its directory.
                string baseZipName = System.IO.Path.GetDirectoryName(MyGlobals.localPath) + "\\";
                string indexFile = null;
                using (ZipArchive zip = ZipFile.Open(MyGlobals.localPath, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry file in zip.Entries)
                    {
                        MyGlobals.filesInZIP.Add(file.FullName);
                        // Matching is a case-insensitive substring test on the full entry path, so
                        // a name such as "a.dgn.bak" also counts as a drawing.
                        if (file.FullName.ToUpper().Contains(".DGN") || file.FullName.ToUpper().Contains(".DWG"))
                        {
                            // Setup runs at most once per verify: setUpMS sets initialMSSetup
                            // whether or not a server was found, and the DWG application is tried
                            // only when no DGN server is available.
                            if (!MyGlobals.initialMSSetup)
                            {
                                setUpMS();
                            }
                            if (!MyGlobals.IsMSInstalled && !MyGlobals.initialACSetup)
                            {
                                setUpAutoCad();
                            }
                            string tempFilePath;
                            if (file.FullName.ToUpper().Contains(".DGN"))
                            {
                                isDGN = true;
                                // Every drawing is extracted to the same fixed temp name,
                                // overwriting the previous one; it is deleted after its references
                                // are read.
                                file.ExtractToFile(baseZipName + "tempdeletefindrefs.dgn", true);
                                tempFilePath = baseZipName + "tempdeletefindrefs.dgn";
                            }
                            else
                            {
                                isDWG = true;
                                file.ExtractToFile(baseZipName + "tempdeletefindrefs.dwg", true);
                                tempFilePath = baseZipName + "tempdeletefindrefs.dwg";
                            }

                            string[] fileRefs;
                            // When the DGN server is available it reads both DGN and DWG entries;
                            // the DWG server is used only for .dwg temp files, and only when the
                            // DGN server is absent.
                            if (MyGlobals.initialMSSetup && MyGlobals.IsMSInstalled)
                            {
                                fileRefs = getFileRefs(tempFilePath);
                                if (fileRefs != null)
                                {
                                    MyGlobals.colZipInfo.Add(new zipfileinfo() { FileFullPath = file.FullName, refNames = fileRefs });
                                }
                            }
                            else if (MyGlobals.initialACSetup && MyGlobals.IsACInstalled && tempFilePath.ToUpper().Contains(".DWG"))
                            {
                                // Drawings without references get null back and are not added to
                                // colZipInfo, so they take no part in the reference check.
                                fileRefs = getACFileRefs(tempFilePath);
                                if (fileRefs != null)
                                {
                                    MyGlobals.colZipInfo.Add(new zipfileinfo() { FileFullPath = file.FullName, refNames = fileRefs });
                                }
                            }
                            File.Delete(tempFilePath);
                        }

                        // Matched on the entry's own name, not its path; when several entries
                        // match, each one is extracted to the same path, and the last one is the
                        // file that gets read.
                        if (file.Name.ToUpper().Contains("PROJECTINDEX.XLSX"))
                        {
                            indexFile = baseZipName + file.Name;
                            file.ExtractToFile(indexFile, true);
                        }

                    }
                }
                // These notes are written before the Unset calls below, because those calls set
                // both installed flags back to false.
                if (!MyGlobals.IsMSInstalled && !MyGlobals.IsACInstalled)
                {
                        MyGlobals.missingFiles.Add("Unable to check for missing references in dgn/dwg files since MircoStation/AutoCAD is not installed");
                }
                else if (!MyGlobals.IsMSInstalled && MyGlobals.IsACInstalled)
                {
                        MyGlobals.missingFiles.Add("Unable to to check for missing references in dgn files since MicroStation is not installed");
                }

                // Quits any CAD application that this run started and clears the setup flags, so
                // the next verify detects the servers again.
                if (MyGlobals.initialMSSetup)
                {
                    UnsetUpMS();
                }
                if (MyGlobals.initialACSetup)
                {
                    UnsetUpAutoCad();
                }

                // One flag for each required index sheet; the file comparison runs only if all
                // seven sheets are present.
                bool hasBasemaps = false, hasSheets = false, hasAlignments = false, hasSurfaces = false, hasInfoFiles = false, hasSurveyFiles = false, has3DModels = false;
                if (indexFile != null)
                {
                    using (var stream = File.Open(indexFile, FileMode.Open, FileAccess.Read))
                    {
                        // Reads the .xlsx workbook as a DataSet with one DataTable for each sheet,
                        // named after the sheet.
                        IExcelDataReader excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);

                        // With UseHeaderRow the first sheet row becomes the column names and is
                        // not a data row.
                        var conf = new ExcelDataSetConfiguration
                        {
                            // Gets or sets a callback to obtain configuration options for a DataTable.
                            ConfigureDataTable = (_) => new ExcelDataTableConfiguration
                            {
                                // Gets or sets a value indicating whether to use a row from the 
                                // data as column names.
                                UseHeaderRow = true
                            }
                        };
                        DataSet result = excelReader.AsDataSet(conf);

                        
                        // Each known sheet adds the cells in its path column (column 0, or column
                        // 1 for "CADD Sheets") that contain a backslash; any other cell is treated
                        // as a non-path and skipped.
                        for (int i = 0; i < result.Tables.Count; i++)
                        {

                            DataTable ddt = result.Tables[i];
                            if (ddt.TableName == "CADD Basemaps")
                            {
                                hasBasemaps = true;
                                // The loop starts at 1, so the first data row after the header is
                                // skipped as well.
                                for (var j = 1; j < ddt.Rows.Count; j++)
                                {
                                    if (ddt.Rows[j][0].ToString().Contains("\\"))
                                    { MyGlobals.filesinIndex.Add(ddt.Rows[j][0].ToString()); }
                                }
                            }
                            else if (ddt.TableName == "CADD Sheets")
                            {
                                hasSheets = true;
                                for (var j = 1; j < ddt.Rows.Count; j++)
                                {
                                    if (ddt.Rows[j][1].ToString().Contains("\\"))
                                    { MyGlobals.filesinIndex.Add(ddt.Rows[j][1].ToString()); }
                                }
                            }
                            else if (ddt.TableName == "Alignments")
                            {
                                hasAlignments = true;
                                for (var j = 1; j < ddt.Rows.Count; j++)
                                {
                                    if (ddt.Rows[j][0].ToString().Contains("\\"))
                                    { MyGlobals.filesinIndex.Add(ddt.Rows[j][0].ToString()); }
                                }
                            }
                            else if (ddt.TableName == "Surfaces")
                            {
                                hasSurfaces = true;
                                for (var j = 1; j < ddt.Rows.Count; j++)
                                {
                                    if (ddt.Rows[j][0].ToString().Contains("\\"))
                                    { MyGlobals.filesinIndex.Add(ddt.Rows[j][0].ToString()); }
                                }
                            }
                            else if (ddt.TableName == "Info Files")
                            {
                                hasInfoFiles = true;
                                for (var j = 1; j < ddt.Rows.Count; j++)
                                {
                                    if (ddt.Rows[j][0].ToString().Contains("\\"))
                                    { MyGlobals.filesinIndex.Add(ddt.Rows[j][0].ToString()); }
                                }
                            }
                            else if (ddt.TableName == "Survey Files")
                            {
                                hasSurveyFiles = true;
                                for (var j = 1; j < ddt.Rows.Count; j++)
                                {
                                    if (ddt.Rows[j][0].ToString().Contains("\\"))
                                    { MyGlobals.filesinIndex.Add(ddt.Rows[j][0].ToString()); }
                                }
                            }
                            else if (ddt.TableName == "3D Models")
                            {
                                has3DModels = true;
                                for (var j = 1; j < ddt.Rows.Count; j++)
                                {
                                    if (ddt.Rows[j][0].ToString().Contains("\\"))
                                    { MyGlobals.filesinIndex.Add(ddt.Rows[j][0].ToString()); }
                                }
                            }
                        }
                    }
                    // A workbook that lacks any of the seven sheets is rejected as a whole, and no
                    // file or reference checks run.
                    if (!(hasBasemaps && hasSheets && hasAlignments && hasSurfaces && hasInfoFiles && hasSurveyFiles && has3DModels))
                    {
                        MyGlobals.missingFiles.Add("Invalid ProjectIndex file, cannot verify ZIP!!" + Environment.NewLine + "Make sure index file was created from the ProjectIndexer.exe application!");
                    }
                    else
                    {

                        foreach (var fi in MyGlobals.filesinIndex)
                        {
                            // The first character is dropped and backslashes become slashes before
                            // a case-insensitive substring match against the entry paths. For
                            // example, "\Basemaps\a.dgn" becomes "BASEMAPS/A.DGN" and matches the
                            // entry "Proj/Basemaps/a.dgn".
                            string tempindexfile = fi.Substring(1);
                           if (MyGlobals.filesInZIP.Any(p => p.ToUpper().Contains(tempindexfile.Replace('\\', '/').ToUpper())))
                            {

                                continue;
                            }
                            else
                            {
                                MyGlobals.missingFiles.Add(fi);
                            }
                        }

                        // Each reference has the form "model~attachment" (DGN) or "~blockname"
                        // (DWG); the part after the tilde is reduced to its last backslash segment
                        // and then searched for in the entry list.
                        foreach (var zipInfo in MyGlobals.colZipInfo)
                        {
                            foreach (var refName in zipInfo.refNames)
                            {
                                string relName;
                                string[] refFileNameType = refName.Split('~');
                                // For example, "Default~C:\proj\ref\road.dgn" has three
                                // backslashes, so relName becomes "ROAD.DGN"; "Default~road.dgn"
                                // has none and is used whole.
                                int c = refFileNameType[1].Count(x => x == '\\');
                                if (c == 0)
                                {
                                    relName = refFileNameType[1].ToUpper();
                                }
                                else
                                {
                                    string[] refPathParts = refFileNameType[1].Split('\\');
                                    relName = refPathParts[refPathParts.Count() - 1].ToUpper();
                                }
                                // A substring match on the bare file name, so a file of that name
                                // in any folder of the archive satisfies the reference.
                                if (MyGlobals.filesInZIP.Any(p => p.ToUpper().Contains(relName)))
                                {

                                    continue;
                                }
                                else
                                {
                                    MyGlobals.missingFiles.Add("Reference " + relName + " not found in file .." + zipInfo.FileFullPath);
                                }
                            }
                        }
                    }
                }
                else
                {
                    MyGlobals.missingFiles.Add("ProjectIndex file not found, cannot verify ZIP!!" + Environment.NewLine + "Make sure zip file was creating using the ProjectIndexer.exe");
                }

                // Runs on the UI thread: it restores the cursor and buttons, then shows Results.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;
                    btnSearch.IsEnabled = true;
                    btnVerify.IsEnabled = true;
                    // An empty list means nothing was missing, so a single success line is added
                    // for Results to display.
                    if (MyGlobals.missingFiles.Count() < 1)
                    {
                        MyGlobals.missingFiles.Add("No missing files or references were found in " + Environment.NewLine + txtZIP.Text);
                    }

                    Results rs = new Results();
                    rs.ShowDialog();
                }
                ));

            }
        }


        /// <summary>
        /// Attaches to a running DGN COM server if there is one, and otherwise starts a new one,
        /// minimized. closeMSApp records whether this program owns the instance, so UnsetUpMS quits
        /// only an instance that was started here. initialMSSetup is set in every case, so the
        /// attempt happens only once per verify.
        /// </summary>
        private void setUpMS()
        {


            try
            {
                // GetActiveObject throws when no instance is registered as running, and the catch
                // then turns to starting a new one.
                MyGlobals.objMS = Marshal.GetActiveObject("MicroStationDGN.Application");
                System.Threading.Thread.Sleep(2000);
                MyGlobals.closeMSApp = false;
                MyGlobals.IsMSInstalled = true;

            }
            catch
            {
                MyGlobals.IsMSInstalled = false;
            }

            // Reached when no running instance was found; if the ProgID is not registered,
            // creating it throws and IsMSInstalled stays false.
            if (!MyGlobals.IsMSInstalled)
            {

                try
                {
                    MyGlobals.objMS = Activator.CreateInstance(Type.GetTypeFromProgID("MicroStationDGN.Application"));
                    System.Threading.Thread.Sleep(2000);
                    MyGlobals.closeMSApp = true;
                    MyGlobals.IsMSInstalled = true;
                    System.Diagnostics.Process tempProc = Process.GetProcessById(MyGlobals.objMS.ProcessID);
                    var handle = tempProc.MainWindowHandle; // Gets the main window handle, but will fail if the window is not immediately
                    ShowWindow(handle, 6); // 6 = minimized
                }
                catch
                {
                    MyGlobals.IsMSInstalled = false;
                }
            }
            MyGlobals.initialMSSetup = true;

        }
        /// <summary>
        /// Quits and releases the server only when this program started it, leaving a user's own
        /// instance open, then clears both flags for the next verify.
        /// </summary>
        private void UnsetUpMS()
        {

            if (MyGlobals.closeMSApp)
            {
                MyGlobals.objMS.Quit();
                System.Threading.Thread.Sleep(2000);
                Marshal.ReleaseComObject(MyGlobals.objMS);
            }
            MyGlobals.initialMSSetup = false;
            MyGlobals.IsMSInstalled = false;
        }
        /// <summary>
        /// Opens the temp drawing in the DGN server, collects "modelName~attachName" for each
        /// attachment in each model, then closes and releases the document. It returns null instead
        /// of an empty array when nothing was found.
        /// </summary>
        private string[] getFileRefs(string fileFullPath)
        {
            List<string> returnValues = new List<string>();

            dynamic dgnRefFile = MyGlobals.objMS.OpenDesignFileForProgram(fileFullPath, true);
            foreach (dynamic model in dgnRefFile.Models)
            {
                if (model.Attachments.Count > 0)
                {
                    foreach (dynamic da in model.Attachments)
                    {
                        // Skips attachments named after the temp copy, so the drawing's own
                        // extracted name is not reported as a missing reference.
                        if (da.AttachName.ToUpper().Contains("TEMPDELETEFINDREFS"))
                            continue;
                        returnValues.Add(model.Name + "~" + da.AttachName);
                    }
                }
            }

            dgnRefFile.Close();
            System.Threading.Thread.Sleep(2000);
            Marshal.ReleaseComObject(dgnRefFile);
            if (returnValues.Count() > 0)
            {
                return returnValues.ToArray();
            }
            return null;
        }

        /// <summary>
        /// The DWG counterpart of setUpMS: it attaches to a running instance or creates one and
        /// records ownership in closeACApp, without minimizing a window.
        /// </summary>
        private void setUpAutoCad()
        {


            try
            {
                // As with the DGN server, GetActiveObject throws when no instance is running, and
                // the catch then turns to starting one.
                MyGlobals.objAC = Marshal.GetActiveObject("AutoCAD.Application");
                System.Threading.Thread.Sleep(2000);
                MyGlobals.closeACApp = false;
                MyGlobals.IsACInstalled = true;

            }
            catch
            {
                MyGlobals.IsACInstalled = false;
            }

            if (!MyGlobals.IsACInstalled)
            {

                try
                {
                    MyGlobals.objAC = Activator.CreateInstance(Type.GetTypeFromProgID("AutoCAD.Application"));
                    System.Threading.Thread.Sleep(2000);
                    MyGlobals.closeACApp = true;
                    MyGlobals.IsACInstalled = true;
                }
                catch
                {
                    MyGlobals.IsACInstalled = false;
                }
            }
            // Set whether or not a server was found, so workerthread does not try again for later
            // DWG entries in the same run.
            MyGlobals.initialACSetup = true;

        }
        /// <summary>
        /// Quits the application only when this program started it, then clears both flags for the
        /// next verify.
        /// </summary>
        private void UnsetUpAutoCad()
        {

            if (MyGlobals.closeACApp)
            {
                MyGlobals.objAC.Quit();
                System.Threading.Thread.Sleep(2000);
            }
            MyGlobals.initialACSetup = false;
            MyGlobals.IsACInstalled = false;
        }

        /// <summary>
        /// Walks the block collection of the opened drawing and records each external-reference
        /// block as "~name". The empty text before the tilde keeps the split in workerthread
        /// working, since element 1 is still the name.
        /// </summary>
        private string[] getACFileRefs(string fileFullPath)
        {
            List<string> returnValues = new List<string>();
            dynamic acDocument = MyGlobals.objAC.Documents.Open(fileFullPath, true);
            for (int i = 0; i < acDocument.Blocks.Count; i++)
            {

                if (acDocument.Blocks.Item(i).IsXRef == true)
                {
                    returnValues.Add("~" + acDocument.Blocks.Item(i).Name);
                }
            }
            acDocument.Close();
            // Returns null when the drawing has no external references, which tells workerthread
            // to leave the drawing out of colZipInfo.
            if (returnValues.Count() > 0)
            {
                return returnValues.ToArray();
            }
            return null;
        }

        #endregion
    }

}

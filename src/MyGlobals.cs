/*
 * Holds the program's shared state as static fields: usage-report settings, one shared HttpClient,
 * ProjectWise sign-in flags and the picked document's project and document ids, the lists used
 * when checking a zip, and MicroStation and AutoCAD flags with their late-bound objects. Any
 * window can read or change these fields, and their values last for the whole run.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace zipVerifier
{
    public static class MyGlobals
    {
        // usage reporting
        public static string googleVersion = "1";
        public static string googleTrackingID = "";
        public static string googleT = "screenview";
        public static string googleAppStandard = "app";
        public static string AppName = "ZipVerifier";
        public static string AppVersion;
        public static HttpClient client = new HttpClient();

        // ProjectWise
        public static bool isPWInitialized = false;
        public static bool isPWLogedIn = false;
        public static bool gotPWSession = false;
        public static int PWHandle = 0;
        public static int selectedFileProjID = -1;
        public static int selectedFileDocID = -1;

        // verify
        public static string localPath;
        public static List<string> filesInZIP;
        public static List<string> filesinIndex;
        /// <summary>
        /// Only this list starts out empty; the other lists stay null until assigned. The Results
        /// window binds to this same instance.
        /// </summary>
        public static List<string> missingFiles = new List<string>();
        public static List<zipfileinfo> colZipInfo;

        // MicroStation and AutoCAD
        public static bool initialMSSetup = false;
        public static bool IsMSInstalled = false;
        public static bool closeMSApp = false;
        public static bool initialACSetup = false;
        public static bool IsACInstalled = false;
        public static bool closeACApp = false;
        public static dynamic objMS;
        public static dynamic objAC;
    }
}

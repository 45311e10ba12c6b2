/*
 * Saves a PDF stream under the current user's Downloads folder and then passes the saved path to
 * Process.Start. PrintPDF builds the path from GetDownloadsFolderPath and hands it, with the
 * stream, to DownloadPrintPDF. GetDownloadsFolderPath asks the shell32 SHGetKnownFolderPath call
 * for the folder once and caches the answer in a static field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace EPaymentsBELSAZOClient.Utilities
{
    class PrintUtilities
    {
		private static string _downloadFolderPath;

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		static extern int SHGetKnownFolderPath(
			[MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

		public static class KnownFolder
		{
			public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
		}
        public static void DownloadPrintPDF(string pdfPath, Stream result)
        {
            // The caller's stream is disposed here along with the file stream, so the caller
            // cannot reuse it after this call.
            using (Stream streamToRead = result)
            {
                using (Stream streamToWriteTo = new FileStream(pdfPath, FileMode.Create))
                {
                    streamToRead.CopyTo(streamToWriteTo);
                }
            }
            System.Diagnostics.Process.Start(pdfPath);
        }

        public static string GetDownloadsFolderPath()
        {
            if (_downloadFolderPath == null)
            {
                SHGetKnownFolderPath(KnownFolder.Downloads, 0, IntPtr.Zero, out _downloadFolderPath);
            }
            return _downloadFolderPath;
        }

        public static void PrintPDF(String fileName, Stream result)
        {
            // With fileName "Receipt42" the path becomes "<Downloads>\Receipt42.pdf", and
            // FileMode.Create replaces any existing file of that name.
            string pdfPath = Path.Combine(GetDownloadsFolderPath(), fileName + ".pdf");
            DownloadPrintPDF(pdfPath, result);
        }
    }
}

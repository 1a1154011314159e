using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace QuaneBex.Services
{
    /// <summary>
    /// إرسال بايتات خام (ESC/POS) إلى طابعة ويندوز عبر الـ spooler بنوع بيانات RAW.
    /// </summary>
    public class RawPrinterHelper
    {
        /// <summary>
        /// This is a class, so it is passed as the pointer StartDocPrinter expects. Field order
        /// must match the native DOC_INFO_1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOC_INFO_1
        {
            public string pDocName = "QuaneBex POS";
            public string? pOutputFile;
            /// <summary>
            /// RAW makes the spooler pass the ESC/POS bytes through without rendering them.
            /// </summary>
            public string pDataType = "RAW";
        }

        /// <summary>
        /// Field order and types must match the native layout, because its size is the array stride
        /// in GetInstalledPrinters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PRINTER_INFO_4
        {
            public string pPrinterName;
            public string pServerName;
            public int Attributes;
        }

        /// <summary>
        /// Local printers together with network printer connections.
        /// </summary>
        private const int PRINTER_ENUM_LOCAL = 0x2;
        private const int PRINTER_ENUM_CONNECTIONS = 0x4;

        /// <summary>
        /// SetLastError = true is what lets Marshal.GetLastWin32Error report why an open failed.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOC_INFO_1 di);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "GetDefaultPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetDefaultPrinter(StringBuilder? pszBuffer, ref int pcchBuffer);

        [DllImport("winspool.drv", EntryPoint = "EnumPrintersW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool EnumPrinters(int flags, string? name, int level, IntPtr pPrinterEnum, int cbBuf, out int pcbNeeded, out int pcReturned);

        /// <summary>
        /// Sends the bytes as one RAW job. An empty name means the Windows default printer. True
        /// only when every byte was written; false when the printer cannot be opened.
        /// </summary>
        public static bool SendBytesToPrinter(string printerName, byte[] bytes)
        {
            // An empty name is replaced by the Windows default printer's name.
            if (string.IsNullOrEmpty(printerName)) printerName = GetDefaultPrinterName();

            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
            {
                Console.WriteLine($"Error opening printer '{printerName}': {Marshal.GetLastWin32Error()}");
                return false;
            }

            // This stays 0 if StartDoc or StartPage fails, so those failures come out false
            // through the length check below. An empty array gives true once the printer opens.
            int written = 0;
            try
            {
                if (StartDocPrinter(hPrinter, 1, new DOC_INFO_1()) > 0)
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        WritePrinter(hPrinter, bytes, bytes.Length, out written);
                        // The page and the document are ended even after a short write, so the job
                        // is not left open.
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                // The handle is closed on every path after a successful open, exceptions included.
                ClosePrinter(hPrinter);
            }

            if (written != bytes.Length) Console.WriteLine($"Error printing to '{printerName}': {written} of {bytes.Length} bytes written");
            return written == bytes.Length;
        }

        /// <summary>أسماء الطابعات المحلية والمتصلة المثبتة على الجهاز.</summary>
        public static List<string> GetInstalledPrinters()
        {
            var names = new List<string>();
            // This first call, with no buffer, only learns the size in bytes that the second call
            // needs.
            EnumPrinters(PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS, null, 4, IntPtr.Zero, 0, out int needed, out _);
            if (needed == 0) return names;

            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (EnumPrinters(PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS, null, 4, buffer, needed, out needed, out int count))
                {
                    int size = Marshal.SizeOf<PRINTER_INFO_4>();
                    for (int i = 0; i < count; i++)
                    {
                        // The names are read out of the buffer before finally frees it.
                        names.Add(Marshal.PtrToStructure<PRINTER_INFO_4>(buffer + i * size).pPrinterName);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return names;
        }

        private static string GetDefaultPrinterName()
        {
            int size = 0;
            // This first call only reports the needed length in characters. The length stays 0
            // when there is no default printer, and the name is then empty.
            GetDefaultPrinter(null, ref size);
            var name = new StringBuilder(size);
            return size > 0 && GetDefaultPrinter(name, ref size) ? name.ToString() : "";
        }
    }
}

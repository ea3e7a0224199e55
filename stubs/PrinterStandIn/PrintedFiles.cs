// SKELETON - to be filled in
using System;

namespace PrinterStandIn
{
    public static class PrintedFiles
    {
        public static string Write(string printerName, string fileName, byte[] data) { throw new NotImplementedException(); }
    }
}

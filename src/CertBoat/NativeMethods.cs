/*
 * Imports a Windows certificate trust list into a system certificate store through crypt32. The
 * path overload reads the file into bytes. The byte overload opens the store named by the
 * SystemStoreName setting, adds the encoded list and closes the store. Each failed native call
 * becomes a Win32Exception carrying the last Win32 error.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using Melvavik.CertBoat.Properties;

namespace Melvavik.CertBoat
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Values for the dwAddDisposition argument of CertAddEncodedCTLToStore; only
        /// ReplaceExisting is used here.
        /// </summary>
        private enum CertStoreAddDisposition
        {
            New = 1,
            UseExisting = 2,
            ReplaceExisting = 3,
            Always = 4,
            ReplaceExistingInheritProperties = 5,
            AddNewer = 6,
            AddNewerInheritProperties = 7
        }

        private const uint PKCS_7_ASN_ENCODING = 0x00010000;
        private const uint X509_ASN_ENCODING = 0x00000001;

        [DllImport("crypt32.dll", EntryPoint = "CertOpenSystemStore", SetLastError = true)]
        private static extern IntPtr CertOpenSystemStore(IntPtr hprov, [MarshalAs(UnmanagedType.LPStr)]string szSubsystemProtocol);

        [DllImport("crypt32.dll", EntryPoint = "CertAddEncodedCTLToStore", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CertAddEncodedCTLToStore(IntPtr hCertStore, uint dwMsgAndCertEncodingType, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)]
        byte[] pbCtlEncoded, uint cbCtlEncoded, uint dwAddDisposition, IntPtr ppCtlContext);

        [DllImport("crypt32.dll", EntryPoint = "CertCloseStore", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

        internal static void AddCTLToStore(byte[] ctlData)
        {
            IntPtr store = CertOpenSystemStore(IntPtr.Zero, Settings.Default.SystemStoreName);

            if (store == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            // The encoding type combines the X.509 and PKCS #7 flags. ReplaceExisting lets a
            // matching list already in the store be replaced. A zero context pointer asks for no
            // returned context, so nothing needs freeing afterwards.
            if (!CertAddEncodedCTLToStore(store, X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, ctlData, (uint)ctlData.Length, (uint)CertStoreAddDisposition.ReplaceExisting, IntPtr.Zero))
            {
                // The error is captured before CertCloseStore runs, since that call can overwrite
                // the last Win32 error; if closing also fails, the thrown exception keeps this add
                // failure as its inner exception.
                Win32Exception baseEx = new Win32Exception(Marshal.GetLastWin32Error());

                if (CertCloseStore(store, 0))
                    throw baseEx;

                throw new Win32Exception(Marshal.GetExceptionForHR(Marshal.GetLastWin32Error()).Message, baseEx);
            }

            if (!CertCloseStore(store, 0))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        internal static void AddCTLToStore(string path)
        {
            AddCTLToStore(File.ReadAllBytes(path));
        }
    }
}

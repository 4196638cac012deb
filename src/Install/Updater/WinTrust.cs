/*
 * Authenticode check of a file through WinVerifyTrust (wintrust.dll) with the generic verify
 * action, no UI, and the certificate chain's revocation checked or not.
 */
using System;
using System.Runtime.InteropServices;

namespace Install.Updater
{
    public enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800b0001,
        ActionUnknown = 0x800b0002,
        SubjectFormUnknown = 0x800b0003,
        SubjectNotTrusted = 0x800b0004,
        FileNotSigned = 0x800b0100,
        SubjectExplicitlyDistrusted = 0x800b0111,
        SignatureOrFileCorrupt = 0x80096010,
        SubjectCertExpired = 0x800b0101,
        SubjectCertificateRevoked = 0x800b010c,
        UntrustedRoot = 0x800b0109,
    }

    public static class WinTrust
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// Passed as the window handle. Together with WTD_UI_NONE this keeps WinVerifyTrust from
        /// showing any dialog, so the check can run unattended.
        /// </summary>
        private static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// WTD_REVOKE_* values go into fdwRevocationChecks and WTD_REVOCATION_CHECK_* values into
        /// dwProvFlags. RunSignatureCheck sets both from the same checkRevocation flag so that the
        /// two fields never disagree.
        /// </summary>
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_REVOKE_WHOLECHAIN = 1;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_IGNORE = 0;
        private const uint WTD_REVOCATION_CHECK_NONE = 0x10;
        private const uint WTD_REVOCATION_CHECK_CHAIN = 0x40;

        /// <summary>
        /// Mirrors WINTRUST_FILE_INFO field by field. cbStruct must carry the marshalled size,
        /// which the API uses to know which fields exist.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Mirrors WINTRUST_DATA in its native field order. Fields left at zero (policy data, state
        /// handle, URL, signature settings) are not used by this check.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// The status comes back as the return value rather than through GetLastError, so
        /// SetLastError is off. The Guid is marshalled as a pointer to the action GUID.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        /// <summary>
        /// Builds the file info and the trust data, runs the generic verification on the file at
        /// path, and maps the returned status onto WinVerifyTrustResult. With checkRevocation true,
        /// every certificate in the chain is checked for revocation. With false, no revocation
        /// check is made.
        /// </summary>
        public static WinVerifyTrustResult RunSignatureCheck(string path, bool checkRevocation)
        {
            var fileInfo = new WinTrustFileInfo
            {
                cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)),
                pcwszFilePath = path,
            };
            // WinTrustData.pFile is a raw pointer, so the file info is copied into unmanaged
            // memory that is owned by this method until the finally block.
            var pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                // fDeleteOld is false because the block was just allocated and holds nothing to
                // free.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = checkRevocation ? WTD_REVOKE_WHOLECHAIN : WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile,
                    dwStateAction = WTD_STATEACTION_IGNORE,
                    dwProvFlags = checkRevocation ? WTD_REVOCATION_CHECK_CHAIN : WTD_REVOCATION_CHECK_NONE,
                };
                // The ignore state action leaves no state data to close afterwards, so a single
                // call completes the check.
                return (WinVerifyTrustResult)WinVerifyTrust(InvalidHandleValue, GenericVerifyV2, ref data);
            }
            finally
            {
                // Frees the path string that StructureToPtr allocated for the LPWStr field, before
                // the block holding the pointer to it is freed.
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}

/*
 * Shows the Windows credential dialog through credui.dll and returns what the user typed, with the
 * password kept in a SecureString. PromptForCredentialsOptions gathers the caption, message,
 * target, parent window, banner, flags and prior error code. PromptForCredentials copies these
 * into a CREDUI_INFO and sets up fixed-size UTF-16 buffers in COM task memory, pre-filled with any
 * supplied user name and password. It then calls the native prompt and turns the filled buffers
 * into a PromptCredentialsResult, clearing and freeing the buffers in a finally block on every
 * path. The caller owns that result and disposes it to dispose the password; the other helpers
 * convert between SecureString, plain strings and unmanaged buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Garvanex.Infrastructure.Security
{
  public static class CredUiHelper
  {
    /// <summary>
    /// Disposing this result disposes only SecurePassword; UserName stays a plain managed string.
    /// </summary>
    public class PromptCredentialsResult : IDisposable
    {
      /// <summary>
      /// Makes Dispose idempotent, so a second call does not touch the already disposed
      /// SecureString.
      /// </summary>
      private bool _isDisposed = false;

      public PromptCredentialsResult(string userName, SecureString securePassword, bool isSaveChecked)
      {
        UserName = userName;
        SecurePassword = securePassword;
        IsSaveChecked = isSaveChecked;
      }

      public string UserName { get; private set; }

      public SecureString SecurePassword { get; private set; }

      public bool IsSaveChecked { get; private set; }

      public void Dispose()
      {
        if (_isDisposed)
          return;

        _isDisposed = true;

        if (SecurePassword != null)
          SecurePassword.Dispose();
      }
    }

    #region - Methods and structs -

    public class PromptForCredentialsOptions
    {
      private string _caption = null;
      private string _message = null;

      public PromptForCredentialsOptions(string targetName, string caption, string message)
      {
        TargetName = targetName;
        Caption = caption;
        Message = message;

        // The default flags keep the entry from being persisted and ask for generic rather than
        // domain credentials; callers can replace them through the Flags setter before prompting.
        Flags = CREDUI_FLAGS.DO_NOT_PERSIST | CREDUI_FLAGS.GENERIC_CREDENTIALS;
      }

      public string Caption
      {
        get
        {
          return _caption;
        }
        set
        {
          // The limit is 128 characters; a null value fails on the Length read, so the constructor
          // needs a non-null caption, and the same holds for message.
          if (value.Length > CREDUI_MAX_CAPTION_LENGTH)
            throw new ArgumentOutOfRangeException("value");

          _caption = value;
        }
      }

      public string Message
      {
        get
        {
          return _message;
        }
        set
        {
          if (value.Length > CREDUI_MAX_MESSAGE_LENGTH)
            throw new ArgumentOutOfRangeException("value");

          _message = value;
        }
      }

      public string TargetName { get; set; }
      public IntPtr HwndParent { get; set; }
      public IntPtr HbmBanner { get; set; }
      public bool IsSaveChecked { get; set; }
      public CREDUI_FLAGS Flags { get; set; }
      public int AuthErrorCode { get; set; }
    }

    public const int CREDUI_MAX_MESSAGE_LENGTH = 32767;
    public const int CREDUI_MAX_CAPTION_LENGTH = 128;

    public const int CRED_MAX_USERNAME_LENGTH = 513;
    public const int CREDUI_MAX_USERNAME_LENGTH = CRED_MAX_USERNAME_LENGTH;
    public const int CREDUI_MAX_PASSWORD_LENGTH = 256;

    [Flags]
    public enum CREDUI_FLAGS
    {
      INCORRECT_PASSWORD = 1,
      DO_NOT_PERSIST = 2,
      REQUEST_ADMINISTRATOR = 4,
      EXCLUDE_CERTIFICATES = 8,
      REQUIRE_CERTIFICATE = 16,
      SHOW_SAVE_CHECK_BOX = 64,
      ALWAYS_SHOW_UI = 128,
      REQUIRE_SMARTCARD = 256,
      PASSWORD_ONLY_OK = 512,
      VALIDATE_USERNAME = 1024,
      COMPLETE_USERNAME = 2048,
      PERSIST = 4096,
      SERVER_CREDENTIAL = 16384,
      EXPECT_CONFIRMATION = 131072,
      GENERIC_CREDENTIALS = 262144,
      USERNAME_TARGET_CREDENTIALS = 524288,
      KEEP_USERNAME = 1048576,
    }

    public enum CredUIPromptReturnCode : int
    {
      Success = 0,
      Cancelled = 1223, //ERROR_CANCELLED
      InvalidParameter = 87, //ERROR_INVALID_PARAMETER
      InvalidFlags = 1004 //ERROR_INVALID_FLAGS
    }

    /// <summary>
    /// Sequential layout with LPWStr fields lets this class be marshalled by reference as the
    /// native CREDUI_INFO structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class CREDUI_INFO
    {
      public int cbSize;
      public IntPtr hwndParent;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pszMessageText;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pszCaptionText;
      public IntPtr hbmBanner;

      public CREDUI_INFO()
      {
        // cbSize is set in the constructor so every instance carries its own marshalled size,
        // which the native call reads first.
        cbSize = Marshal.SizeOf(typeof(CREDUI_INFO));
      }
    }

    /// <summary>
    /// The user name and password go in as raw buffer pointers so the dialog can write into them in
    /// place; the max-chars arguments count characters, not bytes.
    /// </summary>
    [DllImport("credui.dll", CharSet = CharSet.Unicode)]
    public static extern CredUIPromptReturnCode CredUIPromptForCredentials(
        CREDUI_INFO pUiInfo,
        string pszTargetName,
        IntPtr Reserved,
        int dwAuthError,
        IntPtr pszUserName,
        int ulUserNameMaxChars,
        IntPtr pszPassword,
        int ulPasswordMaxChars,
        ref bool pfSave,
        CREDUI_FLAGS dwFlags);

    public static PromptCredentialsResult PromptForCredentials(PromptForCredentialsOptions options, string userName, SecureString password)
    {
      // The object initializer runs after the constructor, so cbSize is already filled in.
      CREDUI_INFO credUiInfo = new CREDUI_INFO()
      {
        pszCaptionText = options.Caption,
        pszMessageText = options.Message,
        hwndParent = options.HwndParent,
        hbmBanner = options.HbmBanner
      };

      IntPtr outUserNamePtr = IntPtr.Zero;
      IntPtr outPasswordPtr = IntPtr.Zero;
      // Seeds the save checkbox; it is passed by ref and holds the user's final choice after the
      // call.
      bool isSaveChecked = options.IsSaveChecked;

      try
      {
        //Allocate space in COM task memory for username
        if (userName == null)
        {
          // 513 characters times 2 bytes plus 2 for a terminator gives 1028 bytes; writing a zero
          // at offset 0 makes the buffer an empty string.
          outUserNamePtr = Marshal.AllocCoTaskMem(CREDUI_MAX_USERNAME_LENGTH * 2 + 2);
          Marshal.WriteInt16(outUserNamePtr, 0, (Int16)0x0000);
        }
        else
        {
          outUserNamePtr = Marshal.StringToCoTaskMemUni(userName);
          // StringToCoTaskMemUni allocates only the name plus its terminator, so the block is
          // grown to the full 1028 bytes, keeping the copied text, so the dialog can write a
          // longer name.
          outUserNamePtr = Marshal.ReAllocCoTaskMem(outUserNamePtr, CREDUI_MAX_USERNAME_LENGTH * 2 + 2);
        }

        //Allocate space in COM task memory for password
        if (password == null)
        {
          outPasswordPtr = Marshal.AllocCoTaskMem(CREDUI_MAX_PASSWORD_LENGTH * 2 + 2);
          Marshal.WriteInt16(outPasswordPtr, 0, (Int16)0x0000);
        }
        else
        {
          outPasswordPtr = Marshal.SecureStringToCoTaskMemUnicode(password);
          outPasswordPtr = Marshal.ReAllocCoTaskMem(outPasswordPtr, CREDUI_MAX_PASSWORD_LENGTH * 2 + 2);
        }

        //Null-terminate the end of the allocated buffers
        Marshal.WriteInt16(outUserNamePtr, CREDUI_MAX_USERNAME_LENGTH * 2, (Int16)0x0000);
        // The terminators sit at byte offsets 1026 and 512, the last two bytes of each buffer, so
        // both strings stay terminated whatever the pre-filled text left behind.
        Marshal.WriteInt16(outPasswordPtr, CREDUI_MAX_PASSWORD_LENGTH * 2, (Int16)0x0000);

        //Prompt for password
        CredUIPromptReturnCode rc = CredUIPromptForCredentials(
            credUiInfo,
            options.TargetName,
            IntPtr.Zero,
            options.AuthErrorCode,
            outUserNamePtr,
            CREDUI_MAX_USERNAME_LENGTH,
            outPasswordPtr,
            CREDUI_MAX_PASSWORD_LENGTH,
            ref isSaveChecked,
            options.Flags);

        //Handle return code
        switch (rc)
        {
          // Cancellation is not an error: the method returns null, and callers must check for it.
          case CredUIPromptReturnCode.Cancelled:
            return null;
          case CredUIPromptReturnCode.InvalidParameter:
            // Win32Exception built from the return code carries the matching system error message.
            throw new System.ComponentModel.Win32Exception((int)rc);
          case CredUIPromptReturnCode.InvalidFlags:
            throw new System.ComponentModel.Win32Exception((int)rc);
          case CredUIPromptReturnCode.Success:
            break; //Success, nothing to do here
          // Any other return code is also raised as a Win32Exception.
          default:
            throw new System.ComponentModel.Win32Exception((int)rc);
        }

        // Both strings are read before the finally block frees the buffers; the password is copied
        // one character at a time into a SecureString, so no managed password string is created.
        return new PromptCredentialsResult(Marshal.PtrToStringUni(outUserNamePtr),
            PtrToSecureString(outPasswordPtr),
            isSaveChecked);
      }
      finally
      {
        //Free memory
        if (outUserNamePtr != IntPtr.Zero)
          Marshal.ZeroFreeCoTaskMemUnicode(outUserNamePtr);

        // ZeroFreeCoTaskMemUnicode overwrites the buffer contents before releasing it.
        if (outPasswordPtr != IntPtr.Zero)
          Marshal.ZeroFreeCoTaskMemUnicode(outPasswordPtr);
      }
    }

    /// <summary>
    /// Reads UTF-16 code units until the first zero, so the buffer must be terminated; for example
    /// the bytes 61 00 62 00 00 00 give "ab". The result is made read-only.
    /// </summary>
    public static SecureString PtrToSecureString(IntPtr p)
    {
      SecureString buffer = new SecureString();

      for (var i = 0; ; ++i)
      {
        char c = (char)Marshal.ReadInt16(p, i * 2);
        if (c == 0)
          break;
        else
          buffer.AppendChar(c);
      }

      buffer.MakeReadOnly();
      return buffer;
    }

    /// <summary>
    /// Copies exactly length characters and needs no terminator; any zero characters inside that
    /// range are kept.
    /// </summary>
    public static SecureString PtrToSecureString(IntPtr p, int length)
    {
      SecureString buffer = new SecureString();

      for (var i = 0; i < length; ++i)
        buffer.AppendChar((char)Marshal.ReadInt16(p, i * 2));

      buffer.MakeReadOnly();
      return buffer;
    }

    /// <summary>
    /// Produces a plain managed copy of the secret; the temporary unmanaged copy is zeroed and
    /// freed in the finally block even if reading it fails.
    /// </summary>
    public static string SecureStringToString(SecureString value)
    {
      IntPtr valuePtr = IntPtr.Zero;
      try
      {
        valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
        return Marshal.PtrToStringUni(valuePtr);
      }
      finally
      {
        Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
      }
    }

    /// <summary>
    /// Null maps to null rather than an empty SecureString; the result is read-only.
    /// </summary>
    public static SecureString StringToSecureString(string value)
    {
      if (value == null)
        return null;

      SecureString secureString = new SecureString();
      foreach (var ch in value)
      {
        secureString.AppendChar(ch);
      }
      secureString.MakeReadOnly();
      return secureString;
    }

    #endregion - Methods and structs -
  }
}

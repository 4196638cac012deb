/*
 * HRESULT-style error codes kept as int constants, so they can be compared directly with signed
 * result values.
 */
namespace Garvanex.Data;

public static class ErrorCodes
{
    /// <summary>
    /// unchecked is required because these hex literals exceed int.MaxValue; for example,
    /// 0x80004004 becomes -2147467260.
    /// </summary>
    public const int DVRC_E_ORPHANPROXY = unchecked((int) 0x81030007);
    public const int FILE_NOT_FOUND = unchecked((int) 0x80070002);
    public const int DVRSC_E_DB_TOO_OLD_DATABASE_VERSION = unchecked((int) 0x8136001B);
    public const int DVRSC_E_FILE_VALIDATION_FAILED = unchecked((int) 0x81360063);
    public const int E_ABORT = unchecked((int) 0x80004004);
    public const int ACCESS_DENIED = unchecked((int) 0x80070005);
    public const int DVRSC_E_INCORRECT_SERVER = unchecked((int) 0x81360057);
}

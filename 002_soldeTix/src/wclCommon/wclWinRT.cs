namespace wclCommon;

public static partial class wclWinRT
{
  public enum SocketProtectionLevel : uint
  {
    SocketProtectionLevel_PlainSocket,
    SocketProtectionLevel_Ssl,
    SocketProtectionLevel_SslAllowNullEncryption,
    SocketProtectionLevel_BluetoothEncryptionAllowNullAuthentication,
    SocketProtectionLevel_BluetoothEncryptionWithAuthentication,
    SocketProtectionLevel_Ssl3AllowWeakEncryption,
    SocketProtectionLevel_Tls10,
    SocketProtectionLevel_Tls11,
    SocketProtectionLevel_Tls12
  }

  public enum SocketQualityOfService : uint
  {
    SocketQualityOfService_Normal,
    SocketQualityOfService_LowLatency
  }

  public enum TrustLevel : uint
  {
    BaseTrust,
    PartialTrust,
    FullTrust
  }

  public enum UnicodeEncoding : uint
  {
    UnicodeEncoding_Utf8,
    UnicodeEncoding_Utf16LE,
    UnicodeEncoding_Utf16BE
  }

  public struct TimeSpan
  {
    [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I8)]
    public long Duration;
  }

  public enum WebAccountState : uint
  {
    WebAccountState_None,
    WebAccountState_Connected,
    WebAccountState_Error
  }
}

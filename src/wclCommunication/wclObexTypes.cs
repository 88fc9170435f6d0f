using System;
using System.IO;

namespace wclCommunication
{
    // -----------------------------------------------------------------------------
    // OBEX protocol values used by the OBEX clients (values as wclObex gives them)
    // -----------------------------------------------------------------------------

    /// <summary>
    /// OBEX request operation codes.
    /// </summary>
    /// <remarks>
    /// <c>OBEX_NONE</c> marks that no request is running (the idle state of the OBEX state machine).
    /// </remarks>
    public enum OBEX_Requests : byte
    {
        OBEX_CONNECT = wclObex.REQ_CONNECT,
        OBEX_DISCONNECT = wclObex.REQ_DISCONNECT,
        OBEX_PUT = wclObex.REQ_PUT,
        OBEX_GET = wclObex.REQ_GET,
        OBEX_NONE = wclObex.REQ_IDLE,
        OBEX_SETPATH = wclObex.REQ_SETPATH,
        OBEX_ABORT = wclObex.REQ_ABORT
    }

    /// <summary>
    /// OBEX response codes (without the final bit) the clients compare answers with.
    /// </summary>
    public enum OBEX_Response : byte
    {
        /// <summary>
        /// The operation goes on: more packets follow (Continue).
        /// </summary>
        OBEX_OK = wclObex.RESP_CONTINUE,
        /// <summary>
        /// The operation is completed with success (OK, the last packet).
        /// </summary>
        OBEX_OK_FINAL_BIT = wclObex.RESP_OK
    }

    /// <summary>
    /// OBEX header identifiers.
    /// </summary>
    public enum OBEX_TagValues : byte
    {
        OBEX_NAME = wclObex.HDR_NAME,
        OBEX_BODY = wclObex.HDR_BODY,
        OBEX_END_OF_BODY = wclObex.HDR_BODY_END,
        OBEX_APP_PARAMETERS = wclObex.HDR_APP_PARAMS
    }

    /// <summary>
    /// OBEX protocol versions.
    /// </summary>
    public enum OBEX_Versions : byte
    {
        OBEX_VERSION = wclObex.VERSION
    }

    /// <summary>
    /// OBEX CONNECT flags.
    /// </summary>
    public enum OBEX_Flags : byte
    {
        OBEX_NONE = 0x00
    }

    // -----------------------------------------------------------------------------
    // OBEX FTP folder listing
    // -----------------------------------------------------------------------------

    /// <summary>
    /// Permissions of an OBEX file object (the "user-perm" attribute of the folder listing).
    /// </summary>
    [Flags]
    public enum wclObexFilePermission
    {
        opNone = 0x00,
        opRead = 0x01,
        opWrite = 0x02,
        opDelete = 0x04
    }

    /// <summary>
    /// A file or folder of an OBEX FTP folder listing.
    /// </summary>
    public class wclObexFileObject
    {
        public Boolean IsDirectory { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public UInt32 Size { get; set; }
        public wclObexFilePermission Permissions { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Created { get; set; }
        public DateTime Accessed { get; set; }
    }

    // -----------------------------------------------------------------------------
    // OBEX server
    // -----------------------------------------------------------------------------

    /// <summary>
    /// The answer of an OBEX server to a request.
    /// </summary>
    public enum wclObexServerOperationResult
    {
        /// <summary>
        /// The request is served (OBEX OK).
        /// </summary>
        orSuccess,
        /// <summary>
        /// The requested object is not found (OBEX Not Found).
        /// </summary>
        orNotFound,
        /// <summary>
        /// The request is refused (OBEX Forbidden).
        /// </summary>
        orForbidden,
        /// <summary>
        /// The requested object type is not supported (OBEX Unsupported Media Type).
        /// </summary>
        orUnsupportedType
    }

    // -----------------------------------------------------------------------------
    // OBEX events
    // -----------------------------------------------------------------------------

    /// <summary>
    /// The event handler prototype of an OBEX operation result.
    /// </summary>
    public delegate void wclObexOperationResultEvent(Object Sender, Int32 Error, String Description);

    /// <summary>
    /// The event handler prototype of an OBEX object (get or put) operation result.
    /// </summary>
    public delegate void wclObexObjectOperationResultEvent(Object Sender, Int32 Error, String Description, Stream Stream);

    /// <summary>
    /// The event handler prototype of an OBEX operation progress.
    /// </summary>
    public delegate void wclObexOperationProgressEvent(Object Sender, UInt32 Length, UInt32 Position);

    /// <summary>
    /// The event handler prototype of the OBEX FTP folder listing result.
    /// </summary>
    public delegate void wclObexFtpDirCompleteEvent(Object Sender, Int32 Error, String Description, wclObexFileObject[] Objects);

    /// <summary>
    /// The event handler prototype of a CONNECT request received by the OBEX OPP server.
    /// </summary>
    public delegate void wclObexOppServerConnectEvent(Object Sender, String Description);

    /// <summary>
    /// The event handler prototype of a GET request received by the OBEX OPP server. The handler sets the
    /// answer and the stream holding the object to send.
    /// </summary>
    public delegate void wclObexOppServerGetRequestEvent(Object Sender, String Mime, out wclObexServerOperationResult Result, out Stream Stream);
}

/*
 * Declares Winsock 2 functions, structures and constants for Bluetooth RFCOMM sockets and for SDP
 * service registration and lookup. WSAStartup with WINSOCK_VERSION comes first, and each success
 * is paired with WSACleanup. Sockets are created with AF_BTH, SOCK_STREAM and BTHPROTO_RFCOMM,
 * then connect, or bind, listen and accept, with socket addresses passed as IntPtr buffers. For
 * event-driven I/O, WSAEventSelect ties a WSACreateEvent handle to the socket and
 * WSAEnumNetworkEvents reports which FD_ events fired. Services are published with WSASetService
 * and found with the WSALookupServiceBegin, Next and End sequence.
 */
using System;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// Windows Sockets 2 API (ws2_32.dll) functions, types and constants used by the framework
    /// (Bluetooth RFCOMM sockets and SDP service registration and lookup).
    /// </summary>
    public static class wclWinSock
    {
        /// <summary>
        /// MAKEWORD(2, 2): the low byte is major version 2 and the high byte minor version 2.
        /// </summary>
        public const ushort WINSOCK_VERSION = 0x0202;

        public const int WCL_WS_TRUE = 1;
        public const int WCL_WS_FALSE = 0;

        /// <summary>
        /// int-returning calls signal failure with SOCKET_ERROR, while socket and accept return
        /// INVALID_SOCKET (IntPtr(-1), all bits set). Every import sets SetLastError, so
        /// Marshal.GetLastWin32Error then gives the Winsock error.
        /// </summary>
        public const int SOCKET_ERROR = -1;
        public static readonly IntPtr INVALID_SOCKET = new IntPtr(-1);
        public static readonly IntPtr WSA_INVALID_EVENT = IntPtr.Zero;

        public const ushort AF_BTH = 32;
        public const int SOCK_STREAM = 1;
        public const int BTHPROTO_RFCOMM = 0x0003;
        /// <summary>
        /// Equals the RFCOMM protocol number, as in the Windows headers.
        /// </summary>
        public const int SOL_RFCOMM = BTHPROTO_RFCOMM;
        public const int SOL_SOCKET = 0xFFFF;
        public const int SO_REUSEADDR = 0x0004;
        public const int SO_SNDBUF = 0x1001;
        public const int SO_RCVBUF = 0x1002;
        /// <summary>
        /// WSAEventSelect makes a socket non-blocking, so this code means the operation cannot
        /// complete yet rather than that it failed.
        /// </summary>
        public const int WSAEWOULDBLOCK = 10035;
        public const uint NS_BTH = 16;

        /// <summary>
        /// Each FD_ mask is 1 shifted by its bit index, e.g. FD_CLOSE = 1 &lt;&lt; 5 = 32. The
        /// index picks the matching slot of WSANETWORKEVENTS.iErrorCode, so a close error is in
        /// iErrorCode[5].
        /// </summary>
        public const int FD_READ_BIT = 0;
        public const int FD_WRITE_BIT = 1;
        public const int FD_ACCEPT_BIT = 3;
        public const int FD_CONNECT_BIT = 4;
        public const int FD_CLOSE_BIT = 5;
        public const int FD_READ = 1 << FD_READ_BIT;
        public const int FD_WRITE = 1 << FD_WRITE_BIT;
        public const int FD_ACCEPT = 1 << FD_ACCEPT_BIT;
        public const int FD_CONNECT = 1 << FD_CONNECT_BIT;
        public const int FD_CLOSE = 1 << FD_CLOSE_BIT;
        /// <summary>
        /// Sizes iErrorCode so the marshaled structure is 4 + 10 * 4 = 44 bytes.
        /// </summary>
        public const int FD_MAX_EVENTS = 10;

        public enum WSAESETSERVICEOP
        {
            RNRSERVICE_REGISTER = 0,
            RNRSERVICE_DELETE = 2
        }

        /// <summary>
        /// WSADATA (the field order of 32-bit Windows; on 64-bit Windows the structure has the same size).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct WSADATA
        {
            public ushort wVersion;
            public ushort wHighVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string szDescription;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string szSystemStatus;
            public ushort iMaxSockets;
            public ushort iMaxUdpDg;
            public IntPtr lpVendorInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WSANETWORKEVENTS
        {
            public int lNetworkEvents;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FD_MAX_EVENTS)]
            public int[] iErrorCode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BLOB
        {
            public uint cbSize;
            public IntPtr pBlobData;
        }

        /// <summary>
        /// Strings are marshaled as UTF-16 pointers for the W entry points below. dwSize must hold
        /// the structure size before each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WSAQUERYSET
        {
            public uint dwSize;
            public string lpszServiceInstanceName;
            public IntPtr lpServiceClassId;
            public IntPtr lpVersion;
            public string lpszComment;
            public uint dwNameSpace;
            public IntPtr lpNSProviderId;
            public string lpszContext;
            public uint dwNumberOfProtocols;
            public IntPtr lpafpProtocols;
            public string lpszQueryString;
            public uint dwNumberOfCsAddrs;
            public IntPtr lpcsaBuffer;
            public uint dwOutputFlags;
            public IntPtr lpBlob;
        }

        /// <summary>
        /// Returns its error code directly instead of setting the last error.
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int WSAStartup(ushort wVersionRequested, ref WSADATA lpWSAData);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int WSACleanup();

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern IntPtr socket(int af, int type, int protocol);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int closesocket(IntPtr s);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int setsockopt(IntPtr s, int level, int optname, IntPtr optval, int optlen);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int getsockopt(IntPtr s, int level, int optname, IntPtr optval, ref int optlen);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int connect(IntPtr s, IntPtr name, int namelen);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int bind(IntPtr s, IntPtr name, int namelen);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int listen(IntPtr s, int backlog);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern IntPtr accept(IntPtr s, IntPtr addr, IntPtr addrlen);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int getpeername(IntPtr s, IntPtr name, ref int namelen);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int getsockname(IntPtr s, IntPtr name, ref int namelen);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int send(IntPtr s, byte[] buf, int len, int flags);

        /// <summary>
        /// Both return the byte count or SOCKET_ERROR; a recv result of 0 means the peer closed the
        /// connection.
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int recv(IntPtr s, byte[] buf, int len, int flags);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern IntPtr WSACreateEvent();

        [DllImport("ws2_32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WSACloseEvent(IntPtr hEvent);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int WSAEventSelect(IntPtr s, IntPtr hEventObject, int lNetworkEvents);

        /// <summary>
        /// Reads and clears the socket's recorded events and resets hEventObject.
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int WSAEnumNetworkEvents(IntPtr s, IntPtr hEventObject,
            ref WSANETWORKEVENTS lpNetworkEvents);

        [DllImport("ws2_32.dll", EntryPoint = "WSASetServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WSASetService(ref WSAQUERYSET lpqsRegInfo, WSAESETSERVICEOP essOperation,
            uint dwControlFlags);

        [DllImport("ws2_32.dll", EntryPoint = "WSALookupServiceBeginW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WSALookupServiceBegin(ref WSAQUERYSET lpqsRestrictions, uint dwControlFlags,
            out IntPtr lphLookup);

        /// <summary>
        /// lpdwBufferLength is in/out: if the buffer at lpqsResults is too small, the call fails
        /// with WSAEFAULT and stores the needed size, so the caller enlarges the buffer and
        /// repeats.
        /// </summary>
        [DllImport("ws2_32.dll", EntryPoint = "WSALookupServiceNextW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WSALookupServiceNext(IntPtr hLookup, uint dwControlFlags, ref uint lpdwBufferLength,
            IntPtr lpqsResults);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int WSALookupServiceEnd(IntPtr hLookup);
    }
}

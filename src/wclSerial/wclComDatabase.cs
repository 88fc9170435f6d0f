using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace wclSerial
{
    using wclCommon;

    /*
     *  Wraps the COM Port Database API from Msports.dll (@link http://msdn2.microsoft.com/en-us/library/ms792360.aspx COM Port Arbitration@endlink).
     *  The class opens and closes the database, claims the lowest free port number, enumerates the port numbers in use
     *  and releases a claimed port number.
     *  <note>
     *  The port is always claimed with ComDBClaimNextFreePort.
     *  </note>
     *  @see http://msdn2.microsoft.com/en-us/library/ms792360.aspx (COM Port Arbitration)
     *  @see http://msdn2.microsoft.com/en-us/library/ms792312.aspx (Serial Communications Best Practices)
     */
    public class wclComDatabase
    {
        private const uint COMDB_MIN_PORTS_ARBITRATED = 256;
        private const uint COMDB_MAX_PORTS_ARBITRATED = 4096;        
        private const uint CDB_REPORT_BITS = 0x00000000;
        private const uint CDB_REPORT_BYTES = 0x00000001;

        private const int COMDB_SUCCESS = 0x00000000;
        private const int COMDB_E_INVALID_ARGUMENT = 0x00010000;
        private const int COMDB_E_OUT_OF_MEMORY = 0x00010001;
        private const int COMDB_E_API_FAILED = 0x00062000;
        private const int COMDB_E_API_NOT_LOADED = 0x00062002;
        private const int COMDB_E_ALREADY_OPENED = 0x00062003;
        private const int COMDB_E_NOT_OPENED = 0x00062004;
        private const int COMDB_E_ACCESS_DENIED = 0x00062005;
        private const int COMDB_E_UNKNOWN = 0x00062006;
        private const int COMDB_E_NOT_CONNECTED = 0x00062007;
        private const int COMDB_E_CAN_NOT_WRITE = 0x00062008;
        private const int COMDB_E_INVALID_PARAMETER = 0x00062009;
        private const int COMDB_E_NO_LOG_SPACE = 0x0006200A;
        private const int COMDB_E_DENIED_REMOVE_UNCLAIMED_PORT = 0x0006200B;

        private nint FComDb;

        private static nint HCOMDB_INVALID_HANDLE_VALUE = wclWinAPI.INVALID_HANDLE_VALUE;

        private const string WCL_COM_DATABASE_API_MUTEX = "WCL_COM_DATABASE_API_MUTEX";

        #region СomDb API
        // external functions

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate int PComDBClaimNextFreePort([In, MarshalAs(UnmanagedType.SysInt)] nint HComDB, [MarshalAs(UnmanagedType.U4), Out()] out uint ComNumber);
        private static PComDBClaimNextFreePort _ComDBClaimNextFreePort = null;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate int PComDBClaimPort([In, MarshalAs(UnmanagedType.SysInt)] nint HComDB, [In, MarshalAs(UnmanagedType.U4)] uint ComNumber, [In, MarshalAs(UnmanagedType.Bool)] bool ForceClaim, [MarshalAs(UnmanagedType.Bool), Out()] out bool Forced);
        private static PComDBClaimPort _ComDBClaimPort = null;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate int PComDBClose([In, MarshalAs(UnmanagedType.SysInt)] nint HComDB);
        private static PComDBClose _ComDBClose = null;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate int PComDBGetCurrentPortUsage([In, MarshalAs(UnmanagedType.SysInt)] nint HComDB, [In, MarshalAs(UnmanagedType.SysInt)] nint Buffer, [In, MarshalAs(UnmanagedType.U4)] uint BufferSize, [In, MarshalAs(UnmanagedType.U4)] uint ReportType, [MarshalAs(UnmanagedType.U4), Out()] out uint MaxPortsReported);
        private static PComDBGetCurrentPortUsage _ComDBGetCurrentPortUsage = null;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate int PComDBOpen([MarshalAs(UnmanagedType.SysInt), Out()] out nint PHComDB);
        private static PComDBOpen _ComDBOpen = null;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate int PComDBReleasePort([In, MarshalAs(UnmanagedType.SysInt)] nint HComDB, [In, MarshalAs(UnmanagedType.U4)] uint ComNumber);
        private static PComDBReleasePort _ComDBReleasePort = null;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate int PComDBResizeDatabase([In, MarshalAs(UnmanagedType.SysInt)] nint HComDB, [In, MarshalAs(UnmanagedType.U4)] uint NewSize);
        private static PComDBResizeDatabase _ComDBResizeDatabase = null;


        private static int ComDBClaimNextFreePort(nint HComDB, out uint ComNumber)
        {
            if (_ComDBClaimNextFreePort != null)
                return _ComDBClaimNextFreePort(HComDB, out ComNumber);
            
            ComNumber = 0;
            return 1;
        }

        private static int ComDBClaimPort(nint HComDB, uint ComNumber, bool ForceClaim, out bool Forced)
        {
            if (_ComDBClaimPort != null)
                return _ComDBClaimPort(HComDB, ComNumber, ForceClaim, out Forced);

            Forced = false;
            return 1;
        }

        private static int ComDBClose(nint HComDB)
        {
            if (_ComDBClose != null)
                return _ComDBClose(HComDB);

            return 1;
        }

        private static int ComDBGetCurrentPortUsage(nint HComDB, nint Buffer, uint BufferSize, uint ReportType, out uint MaxPortsReported)
        {
            if (_ComDBGetCurrentPortUsage != null)
                return _ComDBGetCurrentPortUsage(HComDB, Buffer, BufferSize, ReportType, out MaxPortsReported);
            
            MaxPortsReported = 0;
            return 1;
        }

        private static int ComDBOpen(out nint PHComDB)
        {
            if (_ComDBOpen != null)
                return _ComDBOpen(out PHComDB);

            PHComDB = IntPtr.Zero;
            return 1;
        }

        private static int ComDBReleasePort(nint HComDB, uint ComNumber)
        {
            if (_ComDBReleasePort != null)
                return _ComDBReleasePort(HComDB, ComNumber);

            return 1;
        }

        private static int ComDBResizeDatabase(nint HComDB, uint NewSize)
        {
            if (_ComDBResizeDatabase != null)
                return _ComDBResizeDatabase(HComDB, NewSize);

            return 1;
        }

        private static nint ComDbApiDll = IntPtr.Zero;
        private static int ComDbApiRef = 0;

        private static int LoadComDbApi()
        {
            nint api_mutex = wclHelpers.CreateMutex(WCL_COM_DATABASE_API_MUTEX, true, false);
            if (api_mutex == IntPtr.Zero)
                return COMDB_E_API_FAILED;

            try
            {
                wclWinAPI.WaitForSingleObject(api_mutex, uint.MaxValue);
                try
                {
                    if (ComDbApiRef > 0)
                    {
                        ComDbApiRef++;
                        return COMDB_SUCCESS;
                    }

                    ComDbApiDll = wclWinAPI.LoadLibrary("Msports.dll");
                    if (ComDbApiDll == IntPtr.Zero)
                        return COMDB_E_API_FAILED;

                    // get the function pointers
                    _ComDBClaimNextFreePort = (PComDBClaimNextFreePort)wclWinAPI.GetProcAddress(ComDbApiDll, "ComDBClaimNextFreePort", typeof(PComDBClaimNextFreePort));
                    _ComDBClaimPort = (PComDBClaimPort)wclWinAPI.GetProcAddress(ComDbApiDll, "ComDBClaimPort", typeof(PComDBClaimPort));
                    _ComDBClose = (PComDBClose)wclWinAPI.GetProcAddress(ComDbApiDll, "ComDBClose", typeof(PComDBClose));
                    _ComDBGetCurrentPortUsage = (PComDBGetCurrentPortUsage)wclWinAPI.GetProcAddress(ComDbApiDll, "ComDBGetCurrentPortUsage", typeof(PComDBGetCurrentPortUsage));
                    _ComDBOpen = (PComDBOpen)wclWinAPI.GetProcAddress(ComDbApiDll, "ComDBOpen", typeof(PComDBOpen));
                    _ComDBReleasePort = (PComDBReleasePort)wclWinAPI.GetProcAddress(ComDbApiDll, "ComDBReleasePort", typeof(PComDBReleasePort));
                    _ComDBResizeDatabase = (PComDBResizeDatabase)wclWinAPI.GetProcAddress(ComDbApiDll, "ComDBResizeDatabase", typeof(PComDBResizeDatabase));

                    ComDbApiRef = 1;

                    return COMDB_SUCCESS;
                }
                finally
                {
                    wclWinAPI.ReleaseMutex(api_mutex);
                }
            }
            finally
            {
                wclWinAPI.CloseHandle(api_mutex);
            };
        }

        private static int UnloadComDbApi()
        {
            nint api_mutex = wclHelpers.CreateMutex(WCL_COM_DATABASE_API_MUTEX, true, false);
            if (api_mutex == IntPtr.Zero)
                return COMDB_E_API_FAILED;

            try
            {
                wclWinAPI.WaitForSingleObject(api_mutex, uint.MaxValue);
                try
                {
                    if (ComDbApiRef == 0)
                        return COMDB_E_API_NOT_LOADED;

                    ComDbApiRef -= 1;
                    if (ComDbApiRef == 0)
                    {
                        _ComDBClaimNextFreePort = null;
                        _ComDBClaimPort = null;
                        _ComDBClose = null;
                        _ComDBGetCurrentPortUsage = null;
                        _ComDBOpen = null;
                        _ComDBReleasePort = null;
                        _ComDBResizeDatabase = null;

                        wclWinAPI.FreeLibrary(ComDbApiDll);
                        ComDbApiDll = IntPtr.Zero;
                    }

                    return COMDB_SUCCESS;
                }
                finally
                {
                    wclWinAPI.ReleaseMutex(api_mutex);
                }
            }
            finally
            {
                wclWinAPI.CloseHandle(api_mutex);
            };
        }

        private int DecodeComDbError(int Error)
        {
            switch ((uint)Error)
            {
                // success
                case wclWinErrors.ERROR_SUCCESS:
                    return COMDB_SUCCESS;

                // system level errors
                case wclWinErrors.ERROR_ACCESS_DENIED:
                    return COMDB_E_ACCESS_DENIED;

                case wclWinErrors.ERROR_INVALID_PARAMETER:
                    return COMDB_E_INVALID_PARAMETER;

                case 1013: // ERROR_CANTWRITE
                    return COMDB_E_CAN_NOT_WRITE;

                case 1019: // ERROR_NO_LOG_SPACE
                    return COMDB_E_NO_LOG_SPACE;

                case 2250: // ERROR_NOT_CONNECTED
                    return COMDB_E_NOT_CONNECTED;

                // unknown error
                default:
                    return COMDB_E_UNKNOWN;
            }
        }

        #endregion

        /// <summary>
        ///  Create wclComDatabase object.
        /// </summary>
        public wclComDatabase()
        {
            FComDb = HCOMDB_INVALID_HANDLE_VALUE;
        }

        /// <summary>
        ///  Destroy wclComDatabase object. Closes the database.
        /// </summary>
        ~wclComDatabase()
        {
            Close();
        }

        /// <summary>
        /// Closes the COM Database.
        /// </summary>
        /// <returns>
        /// Result code
        /// <list type="bullet">
        /// <item>0x00000000 if success</item>
        /// <item>0x00062004 if the database was not opened yet.</item>
        /// </list>
        /// </returns>
        /// @see Open
        /// @see Opened
        /// @see http://msdn2.microsoft.com/en-us/library/ms792363.aspx (ComDBClose)
        public int Close()
        {
            if (!Opened)
                return COMDB_E_NOT_OPENED;

            ComDBClose(FComDb);
            FComDb = HCOMDB_INVALID_HANDLE_VALUE;

            UnloadComDbApi();

            return COMDB_SUCCESS;
        }

        /// <summary>
        /// Opens the COM Database.
        /// </summary>
        /// <returns>
        /// Result code
        /// <list type="bullet">
        /// <item>0x00000000 if success</item>
        /// <item>0x00062003 if the database was already opened.</item>
        /// <item>0x00062000 if the API library could not be loaded.</item>
        /// <item>0x00062005 system returned ERROR_ACCESS_DENIED.</item>
        /// <item>0x00062009 system returned ERROR_INVALID_PARAMETER.</item>
        /// <item>0x00062008 system returned ERROR_CANTWRITE.</item>
        /// <item>0x0006200A system returned ERROR_NO_LOG_SPACE.</item>
        /// <item>0x00062007 system returned ERROR_NOT_CONNECTED.</item>
        /// <item>0x00062006 for unknown error.</item>
        /// </list>
        /// </returns>
        /// @see Close
        /// @see Opened
        /// @see http://msdn2.microsoft.com/en-us/library/ms792361.aspx (ComDBOpen)
        public int Open()
        {
            if (Opened)
                return COMDB_E_ALREADY_OPENED;

            int status = LoadComDbApi();
            if (status == COMDB_SUCCESS)
            {
                status = DecodeComDbError(ComDBOpen(out FComDb));
                if (status != COMDB_SUCCESS)
                    UnloadComDbApi();
            }

            return status;
        }

        /// <summary>
        /// Claims lowest available port in the COM Database (implemets ComDBClaimNextFreePort).
        /// </summary>
        /// <param name="Port">To receive a port number claimed (reserved) for arbitration.</param>
        /// <returns>
        /// Result code
        /// <list type="bullet">
        /// <item>0x00000000 if success</item>
        /// <item>0x00062004 if the database was not opened yet.</item>
        /// <item>0x00062005 system returned ERROR_ACCESS_DENIED.</item>
        /// <item>0x00062009 system returned ERROR_INVALID_PARAMETER.</item>
        /// <item>0x00062008 system returned ERROR_CANTWRITE.</item>
        /// <item>0x0006200A system returned ERROR_NO_LOG_SPACE.</item>
        /// <item>0x00062007 system returned ERROR_NOT_CONNECTED.</item>
        /// <item>0x00062006 for unknown error.</item>
        /// </list>
        /// </returns>
        /// @see Open
        /// @see Opened
        /// @see http://msdn2.microsoft.com/en-us/library/ms792362.aspx (ComDBClaimNextFreePort)
        public int ClaimPort(out uint Port)
        {
            if (!(Opened))
            {
                Port = 0;
                return COMDB_E_NOT_OPENED;
            }
                

            uint ComNumber;
            int res = DecodeComDbError(ComDBClaimNextFreePort(FComDb, out ComNumber));

            Port = ComNumber;
            return res;
        }


        /// <summary>
        /// Enumerates all used ports (this function implements the ComDBGetCurrentPortUsage function call).
        /// </summary>
        /// <param name="Ports">The list of port numbers to fill.</param>
        /// <returns>
        /// Result code
        /// <list type="bullet">
        /// <item>0x00000000 if success</item>
        /// <item>0x00010000 if Ports is NULL.</item>
        /// <item>0x00010001 if system gets out of memory.</item>
        /// <item>0x00062004 if the database was not opened yet.</item>
        /// <item>0x00062005 system returned ERROR_ACCESS_DENIED.</item>
        /// <item>0x00062009 system returned ERROR_INVALID_PARAMETER.</item>
        /// <item>0x00062008 system returned ERROR_CANTWRITE.</item>
        /// <item>0x0006200A system returned ERROR_NO_LOG_SPACE.</item>
        /// <item>0x00062007 system returned ERROR_NOT_CONNECTED.</item>
        /// <item>0x00062006 for unknown error.</item>
        /// </list>
        /// </returns>
        /// @see ReleasePort
        /// @see Open
        /// @see Opened
        /// @see http://msdn2.microsoft.com/en-us/library/ms792359.aspx (ComDBGetCurrentPortUsage)
        public int EnumUsedPorts(List<uint> Ports)
        {
            if (Ports == null)
                return COMDB_E_INVALID_ARGUMENT;

            if (!Opened)
                return COMDB_E_NOT_OPENED;

            uint ports;
            int status = DecodeComDbError(ComDBGetCurrentPortUsage(FComDb, IntPtr.Zero, 0, CDB_REPORT_BYTES, out ports));
            if (status == COMDB_SUCCESS)
            {
                Ports.Clear();
                if (ports > 0u)
                {
                    nint p = wclHelpers.AllocHGlobal((int)ports);
                    if (p == IntPtr.Zero)
                        return COMDB_E_OUT_OF_MEMORY;

                    status = DecodeComDbError(ComDBGetCurrentPortUsage(FComDb, p, ports, CDB_REPORT_BYTES, out ports));
                    if (status == COMDB_SUCCESS && ports > 0)
                    {
                        for (uint i = 0; i < ports; i++)
                        {
                            if (Marshal.ReadByte(p, (int)i) != 0)
                                Ports.Add(i + 1);
                        }
                    }

                    Marshal.FreeHGlobal(p);
                }
            }

            return status;
        }

        /// <summary>
        /// Releases the port claimed for arbitration,  and subsequently removes the port from arbitration (implements ComDBReleasePort).
        /// </summary>
        /// <param name="Port">The port number to release.</param>
        /// <returns>
        /// Result code
        /// <list type="bullet">
        /// <item>0x00000000 if success</item>
        /// <item>0x00062004 if the database was not opened yet.</item>
        /// <item>0x00010000 if Port number is less than 1 or greater than 4096.</item>
        /// <item>0x0006200B if the system returned ERROR_INVALID_PARAMETER, which means the port was not claimed.</item>
        /// <item>0x00062005 system returned ERROR_ACCESS_DENIED.</item>
        /// <item>0x00062008 system returned ERROR_CANTWRITE.</item>
        /// <item>0x0006200A system returned ERROR_NO_LOG_SPACE.</item>
        /// <item>0x00062007 system returned ERROR_NOT_CONNECTED.</item>
        /// <item>0x00062006 for unknown error.</item>
        /// </list>
        /// @note ReleasePort removes the port number from arbitration. For more info read about COM Port Arbitration
        /// on MSDN.
        /// </returns>
        /// @see Open
        /// @see Opened
        /// @see http://msdn2.microsoft.com/en-us/library/ms792364.aspx (ComDBReleasePort)
        /// @see http://msdn2.microsoft.com/en-us/library/ms792360.aspx (COM Port Arbitration)
        public int ReleasePort(uint Port)
        {
            if (!Opened)
                return COMDB_E_NOT_OPENED;

            if (Port < 1 || Port > COMDB_MAX_PORTS_ARBITRATED)
                return COMDB_E_INVALID_ARGUMENT;

            int status = DecodeComDbError(ComDBReleasePort(FComDb, Port));
            if (status == COMDB_E_INVALID_PARAMETER)
                status = COMDB_E_DENIED_REMOVE_UNCLAIMED_PORT; // the port was not claimed

            return status;
        }

        /// <summary>
        /// Is the database opened.
        /// </summary>
        /// <returns>true if the database was opened</returns>
        /// @see Open
        /// @see Close
        public bool Opened
        {
            get
            {
                return FComDb != HCOMDB_INVALID_HANDLE_VALUE;
            }
        }
    }
}

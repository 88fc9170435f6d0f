using System;
using System.Runtime.InteropServices;
using System.Threading;

using wclCommon;
using wclCommunication;


namespace wclCommon
{
    // Represents a WinUsb device
    //
    // Brief: If successfully opened the object just lock a WINUSB driver.
    // 
    // As result of Open the Active property returns True.
    // The destruction of the object closes the device also.
    // 
    // The WINUSB driver will not allow a second or subsequent application
    // to open the same device. Once you open a device using the WINUSB driver
    // you must call the Close function, or the destructor for the WINUSB driver to close the device.
    public class wclWinUsbDevice
    {
      private object FCS;
      private string FDevicePath;

      private IntPtr FDevHandle;
      private IntPtr FUsbHandle;

      protected void Enter()
        {
        Monitor.Enter(FCS);
        }

      protected void Leave()
        {
        Monitor.Exit(FCS);
        }


      public wclWinUsbDevice()
        {
        FCS = new object();
        FDevicePath = "";

        FDevHandle = wclWinAPI.INVALID_HANDLE_VALUE;
        FUsbHandle = wclWinAPI.INVALID_HANDLE_VALUE;
        }

      ~wclWinUsbDevice()
        {
        Close();
        FCS = null;
        }



      // Closes the associated device object and libray
      //
      // Return values: 
      //      If the function succeeds result is 
      //        0	<- WCL_E_OPERATION_SUCCEEDED
      //        81926	<- WCL_E_WINUSB_DEVICE_NOT_OPENED
      //
      // Brief: 
      //      Closes object and free associated resources.

      public int Close()
        {
        Enter();
        try
          {
          if (!this.Active) return wclCommonErrors.WCL_E_WINUSB_DEVICE_NOT_OPENED;

          wclWinUsb.Free(FUsbHandle);
          FUsbHandle = wclWinAPI.INVALID_HANDLE_VALUE;

          wclWinAPI.CloseHandle(FDevHandle);
          FDevHandle = wclWinAPI.INVALID_HANDLE_VALUE;
          FDevicePath = "";
          
          return wclWinUsb.Unload();
          }
        finally
          {
          Leave();
          }
        }

      // Opens a WINUSB device
      //
      // Parameters: 
      //      DevicePath [IN]
      //        WinUsb device paths used to communicate with.
      //
      // Return values: 
      //      If the function succeeds result is 
      //        0	<- WCL_E_OPERATION_SUCCEEDED
      //        65536	<- WCL_E_INVALID_ARGUMENT
      //        81924	<- WCL_E_WINUSB_DEVICE_ALREADY_OPENED
      //        81927	<- WCL_E_WINUSB_ERROR_CREATE_DEVICE
      //        81928	<- WCL_E_WINUSB_ERROR_INIT_DEVICE

      public int Open(string DevicePath)
        {
        if (DevicePath == "")
          return wclCommonErrors.WCL_E_INVALID_ARGUMENT;

        Enter();
        try
          {
          if (this.Active) return wclCommonErrors.WCL_E_WINUSB_DEVICE_ALREADY_OPENED;

          int Res = wclWinUsb.Load();
          if (Res == wclCommonErrors.WCL_E_OPERATION_SUCCEEDED)
                {
                // GENERIC_READ | GENERIC_WRITE, no sharing, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL | FILE_FLAG_OVERLAPPED
                FDevHandle = wclWinAPI.CreateFile(DevicePath, 0xC0000000, 0, IntPtr.Zero, 3, 0x80 | 0x40000000, IntPtr.Zero);
                if (FDevHandle == wclWinAPI.INVALID_HANDLE_VALUE)
                    Res = wclCommonErrors.WCL_E_WINUSB_ERROR_CREATE_DEVICE;
                else
                  {
                  if (wclWinUsb.Initialize(FDevHandle, out FUsbHandle))
                    Res = wclCommonErrors.WCL_E_OPERATION_SUCCEEDED;
                  else
                    Res = wclCommonErrors.WCL_E_WINUSB_ERROR_INIT_DEVICE;

                  if (Res != wclCommonErrors.WCL_E_OPERATION_SUCCEEDED)
                    {
                    wclWinAPI.CloseHandle(FDevHandle);
                    FDevHandle = wclWinAPI.INVALID_HANDLE_VALUE;
                    }
                  }

                if (Res != wclCommonErrors.WCL_E_OPERATION_SUCCEEDED)
                    wclWinUsb.Unload();
                else
                    FDevicePath = DevicePath;
                }

          return Res;
          }
        finally
          {
          Leave();
          }
        }

      /// <summary>
      /// Sends an WINUSB control transfer.
      /// </summary>
      /// <param name="RequestType">[in] Characteristics of the request. A bitwise OR of the values listed in the WINUSB Control Request Bitwise Values. The Direction bit of the bmRequestType flag indicates the direction of data transfer for any subsequent data phase.</param>
      /// <param name="Request">[in] The request.</param>
      /// <param name="Value">[in] The value. The meaning of this member depends on the Request field.</param>
      /// <param name="Index">[in] The index. The meaning of this member depends on the Request.</param>
      /// <param name="Data">[in, out] Data to send. On return contains data from device (if any).</param>
      /// <param name="Transferred">[in, out] Count of bytes actually written to the device.</param>
      /// <returns>Returns 0 if successful or an error otherwise.</returns>
      public int ConstrolTranser(byte RequestType, byte Request,
        UInt16 Value, UInt16 Index, ref byte[] Data, out UInt32 Transferred)
        {
        Transferred = 0;

        Enter();
        try
          {
          if (!this.Active)
            return wclCommonErrors.WCL_E_WINUSB_DEVICE_NOT_OPENED;

          UInt16 DataLen = 0;
          if ((Data != null) && (Data.Length > 0))
            DataLen = (UInt16)Data.Length;

          wclWinUsb.WINUSB_SETUP_PACKET SetupPkt = new wclWinUsb.WINUSB_SETUP_PACKET();
          SetupPkt.RequestType = RequestType;
          SetupPkt.Request = Request;
          SetupPkt.Value = Value;
          SetupPkt.Index = Index;
          SetupPkt.Length = DataLen;
          if (!wclWinUsb.ControlTransfer(FUsbHandle, SetupPkt, Data, DataLen, out Transferred, IntPtr.Zero))
            return wclCommonErrors.WCL_E_WINUSB_ERROR_WRITE_DEVICE;

          return wclCommonErrors.WCL_E_OPERATION_SUCCEEDED;
          }
        finally
          {
          Leave();
          }
        }


      /// <summary>
      /// Requests to read from an pipe.
      /// </summary>
      /// <param name="PipeId">The pipe id.</param>
      /// <param name="Data">[in, out] On entry of the function it must contain allocated array with size of the Data that must be read.</param>
      /// <param name="Received">[in, out] On return contains count of bytes actually received.</param>
      /// <returns>Returns 0 if successful or an error otherwise.</returns>
      public int ReadPipe(byte PipeId, ref byte[] Data, out UInt32 Received)
        {
        Received = 0;
        if (Data == null || Data.Length == 0)
          return wclCommonErrors.WCL_E_INVALID_ARGUMENT;

        Enter();
        try
          {
          if (!this.Active) return wclCommonErrors.WCL_E_WINUSB_DEVICE_NOT_OPENED;

          IntPtr AData = wclHelpers.AllocHGlobal(Data.Length);
          if (AData == IntPtr.Zero)
            return wclCommonErrors.WCL_E_OUT_OF_MEMORY;

          try
            {
            if (!wclWinUsb.ReadPipe(FUsbHandle, PipeId, AData, (UInt32)Data.Length, out Received, IntPtr.Zero))
              return wclCommonErrors.WCL_E_WINUSB_ERROR_READ_DEVICE;

            if (Received > 0)
              Marshal.Copy(AData, Data, 0, (int)Received);
            }
          finally
            {
            Marshal.FreeHGlobal(AData);
            }

          return wclCommonErrors.WCL_E_OPERATION_SUCCEEDED;
          }
        finally
          {
          Leave();
          }
        }



      /// <summary>
      /// When the object is associated with a device, this property has the value of TRUE; otherwise, this property has the value of FALSE.
      /// </summary>
      public bool Active
        {
        get
          {
          Enter();
          try
            {
            return (FDevHandle != wclWinAPI.INVALID_HANDLE_VALUE) && (FUsbHandle != wclWinAPI.INVALID_HANDLE_VALUE);
            }
          finally
            {
            Leave();
            }
          }
        }


      /// <summary>
      /// The device path of an active device.
      /// </summary>
      public string DevicePath
        {
        get { return FDevicePath; }
        }



    } // class wclWinUsbDevice

} // namespace wclCommon

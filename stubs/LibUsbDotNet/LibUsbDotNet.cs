// Replacement for LibUsbDotNet, which no package registry here serves: an assembly of that name with
// only the members that 001_libnrf24lu1RF and 002_libprognormerel call, doing the USB work through
// libusb-1.0 by P/Invoke. Transfers return libusb's own status codes.
using System;
using System.Runtime.InteropServices;
using LibUsbDotNet.Main;
using MonoLibUsb;

namespace LibUsbDotNet.Main
{
    /// <summary>A transfer's result: None, or the libusb error code (IoTimedOut is libusb's timeout).</summary>
    public enum ErrorCode { None = 0, IoTimedOut = -7 }

    public enum ReadEndpointID : byte { Ep01 = 0x81 }

    public enum WriteEndpointID : byte { Ep01 = 0x01 }

    public enum EndpointType : byte { Bulk = 2 }

    /// <summary>Finds the device by vendor and product id.</summary>
    public class UsbDeviceFinder
    {
        public readonly int Vid;
        public readonly int Pid;

        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }
    }
}

namespace LibUsbDotNet
{
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
        bool ReleaseInterface(int interfaceID);
    }

    /// <summary>A whole libusb-1.0 device, opened with a session of its own.</summary>
    public class UsbDevice : IUsbDevice
    {
        private MonoUsbSessionHandle session;
        private MonoUsbDeviceHandle handle;

        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            MonoUsbSessionHandle session = new MonoUsbSessionHandle();
            MonoUsbDeviceHandle handle = MonoUsbApi.OpenDeviceWithVidPid(session, finder.Vid, finder.Pid);
            if (handle == null)
            {
                session.Close();
                return null;
            }
            return new UsbDevice { session = session, handle = handle };
        }

        /// <summary>Each device's session is ended by its Close, so no global resource is left here.</summary>
        public static void Exit()
        {
        }

        public bool IsOpen
        {
            get { return handle.IsOpen; }
        }

        public bool Close()
        {
            handle.Close();
            session.Close();
            return true;
        }

        public bool SetConfiguration(byte config)
        {
            return MonoUsbApi.SetConfiguration(handle, config) == 0;
        }

        public bool ClaimInterface(int interfaceID)
        {
            return MonoUsbApi.ClaimInterface(handle, interfaceID) == 0;
        }

        public bool ReleaseInterface(int interfaceID)
        {
            return MonoUsbApi.ReleaseInterface(handle, interfaceID) == 0;
        }

        /// <summary>
        /// Unlike LibUsbDotNet, where the endpoint type picks the kind of transfer and
        /// readBufferSize sizes the reader's buffer, this stub ignores both, so every read is a
        /// libusb bulk transfer of the caller's whole buffer.
        /// </summary>
        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID, int readBufferSize, EndpointType endpointType)
        {
            return new UsbEndpointReader(handle, (byte)readEndpointID);
        }

        /// <summary>
        /// The endpoint type is ignored here too, so every write is a bulk transfer, whereas
        /// LibUsbDotNet picks the transfer from the type.
        /// </summary>
        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID, EndpointType endpointType)
        {
            return new UsbEndpointWriter(handle, (byte)writeEndpointID);
        }
    }

    /// <summary>A bulk endpoint of an open device.</summary>
    public abstract class UsbEndpointBase
    {
        private readonly MonoUsbDeviceHandle handle;
        private readonly byte endpoint;

        internal UsbEndpointBase(MonoUsbDeviceHandle handle, byte endpoint)
        {
            this.handle = handle;
            this.endpoint = endpoint;
        }

        /// <summary>A closed device answers as one that is gone (libusb's NO_DEVICE).</summary>
        protected ErrorCode Transfer(byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = 0;
            if (!handle.IsOpen) return (ErrorCode)(-4);
            return (ErrorCode)MonoUsbApi.BulkTransfer(handle, endpoint, buffer, buffer.Length, out transferLength, timeout);
        }
    }

    public class UsbEndpointReader : UsbEndpointBase
    {
        internal UsbEndpointReader(MonoUsbDeviceHandle handle, byte endpoint) : base(handle, endpoint)
        {
        }

        public ErrorCode Read(byte[] buffer, int timeout, out int transferLength)
        {
            return Transfer(buffer, timeout, out transferLength);
        }
    }

    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(MonoUsbDeviceHandle handle, byte endpoint) : base(handle, endpoint)
        {
        }

        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            return Transfer(buffer, timeout, out transferLength);
        }
    }
}

namespace MonoLibUsb
{
    /// <summary>A libusb context.</summary>
    public class MonoUsbSessionHandle
    {
        internal IntPtr Context;

        public MonoUsbSessionHandle()
        {
            MonoUsbApi.libusb_init(out Context);
        }

        internal void Close()
        {
            if (Context != IntPtr.Zero) MonoUsbApi.libusb_exit(Context);
            Context = IntPtr.Zero;
        }
    }

    /// <summary>An open libusb device.</summary>
    public class MonoUsbDeviceHandle
    {
        internal IntPtr Handle;

        internal MonoUsbDeviceHandle(IntPtr handle)
        {
            Handle = handle;
        }

        internal bool IsOpen
        {
            get { return Handle != IntPtr.Zero; }
        }

        public void Close()
        {
            if (IsOpen) MonoUsbApi.libusb_close(Handle);
            Handle = IntPtr.Zero;
        }
    }

    public static class MonoUsbApi
    {
        private const string LIBUSB = "libusb-1.0.so.0";

        [DllImport(LIBUSB)] internal static extern int libusb_init(out IntPtr context);
        [DllImport(LIBUSB)] internal static extern void libusb_exit(IntPtr context);
        [DllImport(LIBUSB)] internal static extern void libusb_close(IntPtr handle);
        [DllImport(LIBUSB)] private static extern IntPtr libusb_open_device_with_vid_pid(IntPtr context, ushort vid, ushort pid);
        [DllImport(LIBUSB)] private static extern int libusb_detach_kernel_driver(IntPtr handle, int interfaceNumber);
        [DllImport(LIBUSB)] private static extern int libusb_set_configuration(IntPtr handle, int configuration);
        [DllImport(LIBUSB)] private static extern int libusb_claim_interface(IntPtr handle, int interfaceNumber);
        [DllImport(LIBUSB)] private static extern int libusb_release_interface(IntPtr handle, int interfaceNumber);
        [DllImport(LIBUSB)] private static extern int libusb_bulk_transfer(IntPtr handle, byte endpoint, byte[] data, int length, out int transferred, uint timeout);

        /// <summary>Returns null when no such device is plugged in.</summary>
        public static MonoUsbDeviceHandle OpenDeviceWithVidPid(MonoUsbSessionHandle sessionHandle, int vendorID, int productID)
        {
            IntPtr handle = libusb_open_device_with_vid_pid(sessionHandle.Context, (ushort)vendorID, (ushort)productID);
            return handle == IntPtr.Zero ? null : new MonoUsbDeviceHandle(handle);
        }

        public static int DetachKernelDriver(MonoUsbDeviceHandle deviceHandle, int interfaceNumber)
        {
            return libusb_detach_kernel_driver(deviceHandle.Handle, interfaceNumber);
        }

        public static int SetConfiguration(MonoUsbDeviceHandle deviceHandle, int configuration)
        {
            return libusb_set_configuration(deviceHandle.Handle, configuration);
        }

        public static int ClaimInterface(MonoUsbDeviceHandle deviceHandle, int interfaceNumber)
        {
            return libusb_claim_interface(deviceHandle.Handle, interfaceNumber);
        }

        public static int ReleaseInterface(MonoUsbDeviceHandle deviceHandle, int interfaceNumber)
        {
            return libusb_release_interface(deviceHandle.Handle, interfaceNumber);
        }

        public static int BulkTransfer(MonoUsbDeviceHandle deviceHandle, byte endpoint, byte[] data, int length, out int actualLength, int timeout)
        {
            return libusb_bulk_transfer(deviceHandle.Handle, endpoint, data, length, out actualLength, (uint)timeout);
        }
    }
}

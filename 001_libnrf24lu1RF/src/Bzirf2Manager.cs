using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace lib_nrf24lu1_RF
{
    /// <summary>
    /// This class detect and enables the use of a RF transceiver device based on nRF24LU1+ chip.
    /// This device is Serial to USB & RF
    /// data can be sent (Send) and received (\bRead\b event is triggered upon arrival).
    /// </summary>
    public class Bzirf2Manager : UserControl
    {    
        // VID & PID
        private const int VENDOR_ID = 0x4d8;
        private const int PRODUCT_ID = 0x14;
      
        /// <summary>
        /// True if the device is detected on an USB port
        /// </summary>
        public bool USBdongleconected = false;

        private UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(VENDOR_ID, PRODUCT_ID);
        
        // RF moudule on-off
        private const byte CMD_RF_ON = 0xAA;
        private const byte CMD_RF_OFF = 0xBB;
        private const byte CMD_SEND_RF = 0xFF;

        // size of bytes interchanged with USB
        private const int numbytes = 64;
               
        private PICAsync pa;
        private Thread IntThread;

        // endpoint for USB
        private UsbEndpointReader endpoint_r;
        private UsbEndpointWriter endpoint_w;
        private byte[] usbCmd_ = new byte[numbytes];
        private UsbDevice MyUsbDevice;
      
        
        // USB functions 
        private void InitUsb()
        {
            // If the device is already open, it is reused and not reopened.
            if (!USBdongleconected)
            {
                try
                {
                    // Find and open the usb device.
                    MyUsbDevice = UsbDevice.OpenUsbDevice(MyUsbFinder);
                    // Turned into the catch below, so a missing dongle leaves USBdongleconected
                    // false and Start returns false.
                    if (MyUsbDevice == null) throw new Exception("RFUSB Not Found.");

                    // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                    // it exposes an IUsbDevice interface. If not (WinUSB) the 
                    // 'wholeUsbDevice' variable will be null indicating this is 
                    // an interface of a device; it does not require or support 
                    // configuration and interface settings. 
                    
                    // get whole device
                    IUsbDevice wholeUsbDevice = MyUsbDevice as IUsbDevice;
                    if (!ReferenceEquals(wholeUsbDevice, null))
                    {
                        // Select config #1
                        wholeUsbDevice.SetConfiguration(1);

                        // Claim interface #1.
                        wholeUsbDevice.ClaimInterface(1);
                    }

                    // The reader buffer size matches usbCmd_, so one read never exceeds the
                    // 64-byte buffer.
                    endpoint_r = MyUsbDevice.OpenEndpointReader(ReadEndpointID.Ep01, numbytes, EndpointType.Bulk);
                    endpoint_w = MyUsbDevice.OpenEndpointWriter(WriteEndpointID.Ep01, EndpointType.Bulk);
                    USBdongleconected = true;
                }
                catch
                {
                    // no proper usb device was found; one that opened is closed again
                    CloseUsb();
                    USBdongleconected = false;
                }
            }
        }

        private void CloseUsb()
        {
            if (MyUsbDevice != null)
            {
                if (MyUsbDevice.IsOpen)
                {
                    // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                    // it exposes an IUsbDevice interface. If not (WinUSB) the 
                    // 'wholeUsbDevice' variable will be null indicating this is 
                    // an interface of a device; it does not require or support 
                    // configuration and interface settings. 
                    IUsbDevice wholeUsbDevice = MyUsbDevice as IUsbDevice;
                    if (!ReferenceEquals(wholeUsbDevice, null))
                    {
                        // Release interface #1.
                        wholeUsbDevice.ReleaseInterface(1);
                    }

                    MyUsbDevice.Close();
                }
                MyUsbDevice = null;
                // UsbDevice.Exit releases the library's global resources. It comes after Close so
                // the device is shut first.
                UsbDevice.Exit();
                USBdongleconected = false;
            }
        }

        // connect the nrf24le1 to RF
        private bool RF_conectar(byte canal, byte dir) 
        {
            ErrorCode ec = ErrorCode.None;
            int transfered = 0;

            usbCmd_[0] = CMD_RF_ON;
            // Command layout is [0] command, [1] channel, [2] dir. The rest of the 64 bytes keep
            // whatever the buffer last held. The channel gives 2400 + canal MHz, for example 76
            // gives 2476 MHz.
            usbCmd_[1] = canal;
            usbCmd_[2] = dir;
            // call her to catch USB_PORT_Closed error
            ec = endpoint_w.Write(usbCmd_, 1000, out transfered);
            // True only when the write reports ErrorCode.None, for example no timeout within 1000
            // ms.
            if (ec == ErrorCode.None) return true;
            else return false;
        }

        // disconnect the nrf24le1 from RF
        private bool RF_desconectar() 
        {
            ErrorCode ec = ErrorCode.None;
            int transfered = 0;
            try
            {
                usbCmd_[0] = CMD_RF_OFF;
                endpoint_w.Write(usbCmd_, 1000, out transfered);
            }
            catch { }
            if (ec == ErrorCode.None) return true;
            else return false;
        }

        // send a frame to the nrf24le1 (to RF)
        private int RF_enviar(byte[] Data)
        {
            int bytesWritten = 0;
            ErrorCode ec = endpoint_w.Write(Data, 1000, out bytesWritten);
            if (ec == ErrorCode.None) return 0;
            else return 1;
        }

        // read a frame from the device, if any
        private UInt32 TryReceive(out byte[] outarray)
        {
            int bread = 0;
            int i = 0;
            ErrorCode ec = ErrorCode.None;
            
            // Any exception from the read is treated the same as an empty read: no frame is
            // reported.
            try { ec = endpoint_r.Read(usbCmd_, 1000, out bread); }
            catch { }
            if (bread > 0)
            {
                outarray = new byte[bread];
                // The frame is copied out because usbCmd_ is overwritten by the next read or
                // command.
                for (i = 0; i < bread; i++) outarray[i] = usbCmd_[i];
                return 1;
            }
            else
            {
                outarray = null;
                // A read error other than a timeout (the dongle unplugged) answers at once, so it
                // is told apart (2) and ends the reader thread rather than spinning it.
                if (ec != ErrorCode.None && ec != ErrorCode.IoTimedOut) return 2;
                return 0;
            }
        }

        /// <summary>
        /// Constructor of Bzirf2Manager class.
        /// </summary>
        public Bzirf2Manager()
        {
            // Forces handle creation at construction, so IsHandleCreated is already true and
            // Invoke can work before the control is placed on a form.
            if (!IsHandleCreated) CreateControl();
        }

        /// <summary>
        /// Signature shared by the reader thread callback and the marshalled event raiser.
        /// </summary>
        private delegate void CallBack(byte[] data);

        /// <summary>
        /// This event is triggered whenever a frame is rceived by the RFUSB module from an external device.
        /// The received data is attached to the event handler.
        /// </summary>
        public event NewBziRF2DataEventHandler Read;

        // triggers event only if Bzirf2Manager is contained in control
        private void NewUSBIntData(byte[] data)
        {
            CallBack cb = new CallBack(FireEventNewUSBIntData);
            try
            {
                // Invoke runs the handlers on the interface thread and blocks this reader thread
                // until they return. Without a window handle there is no thread to marshal to, so
                // the frame is dropped.
                if (IsHandleCreated) Invoke(cb, data);
                // else ignore the packet
            }
            catch
            {
                // if Bzirf2Manager is not contained in control ignore the packet
            }
        }

        private void FireEventNewUSBIntData(byte[] data)
        {
            Read(new NewBziRF2DataEventArgs(data));
        }

        /// <summary>
        /// This thread will loop until a stop request is received
        /// </summary>
        private class PICAsync
        {
            /// <summary>
            /// Volatile, because RequestStop writes this flag from the caller's thread while
            /// IntWatch reads it on the reader thread.
            /// </summary>
            private volatile bool _shouldStop = false;
            private CallBack CallBackMethod;
            private Bzirf2Manager manager;
            public PICAsync(CallBack cb, Bzirf2Manager ma)
            {
                CallBackMethod = cb;
                manager = ma;
            }

            public void IntWatch()
            {
                byte[] outarray;
                try
                {
                    while (_shouldStop != true)
                    // this loop is exited by a stop request or by the thread.Abort
                    {
                        // Read waits up to 1000 ms and then yields zero bytes. The flag is
                        // therefore rechecked at least about once a second, even when no frames
                        // arrive.
                        UInt32 received = manager.TryReceive(out outarray);
                        if (received == 1) CallBackMethod(outarray);
                        else if (received == 2) break;
                    }
                }
                catch (ThreadAbortException)
                {
                    // Reached when the finalizer aborts the thread, so the radio still gets the
                    // off command and the device is closed.
                    manager.RF_desconectar();
                    manager.CloseUsb();
                }
                // Normal exit after RequestStop. The radio is switched off here, while the abort
                // path does it in the catch above. Either way the device is closed, so the next
                // Start opens it again.
                if (_shouldStop == true) // User wants to Stop the Watch operation
                {
                    manager.RF_desconectar();
                }
                manager.CloseUsb();
            }

            public bool RequestStop()
            {
                _shouldStop = true;
                return true;
            }
            public bool RequestStart(byte canal, byte dir)
            {
                _shouldStop = false;
                return manager.RF_conectar(canal, dir);
            }

            public int Send(byte[] Data)
            {
                return manager.RF_enviar(Data);
            }
        }

        /// <summary>
        /// IsAlive stays true after Stop until the pending read returns, which takes up to 1000 ms.
        /// </summary>
        public bool RFIsRunning() { if (IntThread == null) return false; else return IntThread.IsAlive; }


        /// <summary>
        /// Send a frame to the RFUSB module.
        /// The frame is send to the USB controler embedded in the dongle.
        /// The frame is then forwarded to the RF, sent to another device by a PTX packet.
        /// </summary>
        /// <param name="Data">Data to send. Data has to be 32 bytes array.</param>
        /// <returns>0 if sent, 1 if the dongle did not take it, 3 if the RF module is not running.</returns>
       
        public int Send(byte[] Data)
        {
            // Returns 3 without touching USB when no reader thread is alive.
            if (RFIsRunning()) return pa.Send(Data);    // ignore sent data if the RFmodule is not listening to RF
            else return 3;
        }
        
        /// <summary>
        /// Once connected to the PC, starts the dongle 24L01+ module in RF mode.
        /// </summary>
        /// <param name="canal">Channel on which the reception of the RF packets are checked (between 0 and 124).
        /// Tuning the channel also enables to choose the frequency:
        /// (Each step (1 to 124) equals 1 MHz)
        /// 000 = 2400 MHz
        /// 001 = 2401 MHz
        /// 124 = 2524 MHz
        ///</param>
        /// <param name="dir">Dirrection of the communication, sent to the dongle with the start command.
        /// </param>
        /// <returns>return  true is started and false otherwise.</returns>
        
        public bool Start(byte canal, byte dir)
        {
            InitUsb();
            if (USBdongleconected == true)
            {
                // A second reader thread is never started while one is alive. Start then returns
                // false, even though the USB device stays open, and pa stays the running thread's.
                if ((IntThread == null) || (IntThread.IsAlive == false))
                {
                    pa = new PICAsync(new CallBack(NewUSBIntData), this);
                    // The thread starts only if the on command was written successfully.
                    if (pa.RequestStart(canal, dir))
                    {
                        // init the interruption receiver thread only once
                        IntThread = new Thread(pa.IntWatch);
                        // A background thread, so it does not keep the process alive after the
                        // forms close.
                        IntThread.IsBackground = true;
                        // Highest priority, so incoming frames are picked up promptly despite the
                        // busy read loop.
                        IntThread.Priority = ThreadPriority.Highest; 
                        IntThread.Start();                               
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Function that send Stop send signal to interruption looping thread.
        /// </summary>
        public bool Stop()
        {
            if (IntThread != null)
            {
                // Only raises the flag. The thread ends, sends the off command and closes the
                // device, after its current read finishes.
                return pa.RequestStop();
            }
            else return false;
        }

        /// \cond INTERNAL
        ~Bzirf2Manager()
        {
            // Runs on the finalizer thread. Aborting the reader makes it send the off command
            // before it ends.
            if (IntThread != null) IntThread.Abort();
        }
        /// \endcond
    }


    /// <summary>
    /// Argument to newData event. Contains bytes array.
    /// </summary>
    public class NewBziRF2DataEventArgs : EventArgs
    {
        public byte[] newdata;

        public NewBziRF2DataEventArgs(byte[] data)
        {
            this.newdata = data;
        }
    }
    /// <summary>
    /// Delegate function that must be associated with data event handler.
    /// The data handler function is triggered whenever a frame is received by the RFUSB module.
    /// The data handler function must then be in charge of the data handeling.
    /// </summary>
    public delegate void NewBziRF2DataEventHandler(NewBziRF2DataEventArgs e);
}

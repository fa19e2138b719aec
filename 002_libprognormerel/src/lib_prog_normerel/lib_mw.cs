using System;
using System.Text;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using System.Threading;
using System.IO;

namespace lib_prog_normerel {

  #region PROGRAM_EVENTS

  public class ProgramEventArgs : EventArgs {
    private int progress; // 0-100
    public int Progress {
      get {
        return progress;
      }
    }

    public ProgramEventArgs (int p) {
      progress = p;
    }
  }

  public class MemoryRegion {
    public Byte Type;

    public UInt32 Address;

    public UInt32 Size;

    public Byte[] vData;
    public MemoryRegion () {
    }
  }

  public struct ProgramDevice {
    public byte Command;
    public uint Address;
    // In buffer indices : 0..5 is header
    // 6..63 is program data
    public byte BytesPerPacket;
    private const byte SIZE = 64;
    public byte[] Data;

    /// <summary>
    /// Packet layout: byte 0 is the command, bytes 1-4 the little-endian address, byte 5 the byte
    /// count, and bytes 6..63 the data. Data must be no longer than 58 bytes or BlockCopy throws.
    /// </summary>
    public byte[] ToBytes () {
      byte[] buffer = new byte[SIZE];
      // the command we want to send
      buffer [0] = Command;
      // the address for returning the data of verification
      Buffer.BlockCopy (BitConverter.GetBytes (Address), 0, buffer, 1, 4);
      // total bytes sent
      buffer [5] = BytesPerPacket;
      // data that we want to send
      Buffer.BlockCopy (Data, 0, buffer, 6, Data.Length);
      return buffer;
    }
  }

  #endregion //PROGRAM_EVENTS


  //delegate for the program event (Progress)
  public delegate void ProgramProgressEventHandler (object sender, ProgramEventArgs args);

  public class progmow2 {
    #region DEF

    public event ProgramProgressEventHandler Progress;
    private const int DEBUG = 0;
    private const int MAX_REGIONS = 6;

    private MemoryRegion[] MemRegion;
    private byte regions = 0;

    //GartaVia device constants
    private const int VENDOR_ID = 0x04D8;
    private const int PRODUCT_ID = 0x3C;

    private const byte QUERY_DEVICE = 2;
    private const byte ERASE_DEVICE = 4;
    private const byte PROGRAM_DEVICE = 5;
    private const byte PROGRAM_COMPLETE = 6;
    private const byte GET_DATA = 7;
    private const byte MOW_BATT = 9;

    private const byte MAX_WAIT = 7;
    private const byte HEX_FILE_BYTES_PER_LINE = 16;
    private const byte MAX_LONG_LIN = 48;

    private const byte MEMORY_REGION_PROGRAM_MEM = 1;
    private const byte MEMORY_REGION_EEDATA = 2;
    private const byte MEMORY_REGION_CONFIG = 3;
    private const byte MEMORY_REGION_END = 0xff;

    private const byte DEVICE_FAMILY_PIC18 = 1;

    private const int BATT_FULL = 0xff;
    private const int BATT_MAX = 418;
    private const int BATT_MIN = 370;

    private const int EP_WRITE = 1;
    private const int EP_READ = 0x81;
    private const int _TIMEOUT_WR = 200;
    private const int _TIMEOUT_RD = 200;

    private const byte P_Command = 0;
    private const byte P_address = 1;
    private const byte P_bytesPacket = 5;
    private const byte P_Data = 6;

    private const byte COMMAND_DATA = 58;

    private const byte QR_Command = 0;
    private const byte QR_bytesPacket = 1;
    private const byte QR_DeviceFamily = 2;
    private const byte QR_MemRegion = 3;
    private const byte QR_sizeMemRegion = 9;
    private const byte QR_MemRegionSize = 5;

    /*verify and program progress*/
    private const int PROGRESS_INF = 4;
    private const int PROGRESS_HEX = 10;
    private const int PROGRESS_ERASE = 12;
    private const int PROGRESS_ERASE_A = 5;
    private const int PROGRESS_PROGRAM = 32;
    private const int PROGRESS_PROGRAM_A = 32;
    private const int PROGRESS_VERIFY = 64;
    private const int PROGRESS_VERIFY_A = 36;
    private const int PROGRESS_COMPLETE = 101;
    private const int PROGRESS_ERRORVER = 106;
    private const int PROGRESS_ERRORPRO = 105;
    private const int PROGRESS_ERRORMEM = 0xC9;

    private const int DEC_TO_CHAR = 48;
    private const int DEC_TO_HEX = 55;

    private const int numbytes = 64;

    MonoLibUsb.MonoUsbDeviceHandle GartaviaUsbDev;
    public bool deviceAttached = false;
    public byte bootloaderState = 0xFF;

    private int gartaviaBattery;
    private int gartaviaFirmware;

    private byte bytes_addr;
    private byte bytes_pack;
    private uint max_address;


    #endregion //DEF


    private MonoLibUsb.MonoUsbSessionHandle sessionHandle = null;

    //constructor
    public progmow2 () {
      sessionHandle = new MonoLibUsb.MonoUsbSessionHandle ();
      MemRegion = new MemoryRegion[MAX_REGIONS];
    }

    //destructor
    ~progmow2 () {
      UsbDevice.Exit ();
    }


    //update gartaVia's firmware and battery data
    public bool UpdateBatFirm () {
      byte[] writeBuffer = new byte[numbytes];
      byte[] readBuffer;
      Int32 progr, aux;
      bool correct = false;

      if (normerel_connectUSB ()) {  
        writeBuffer [0] = MOW_BATT;
        if (normerel_send (writeBuffer) == numbytes) {
          if (normerel_recv (out readBuffer) > 0) {
            progr = 0;
            // Raw reading is little-endian in bytes 6-7, scaled by 660/1024. Example: raw 640 →
            // 412, which is (412-370)*100/48 = 87%.
            aux = readBuffer [6] + readBuffer [7] * 256;
            aux = (aux * 660) / 1024;
            // A high byte of 0xFF is treated as the full marker and wins over the computed level.
            if (readBuffer [7] == BATT_FULL) {
              progr = 100;
            }
            else if (aux >= BATT_MIN) {
              //range of the usual port for a full battery		
              aux = (aux - BATT_MIN) * 100 / (BATT_MAX - BATT_MIN);
              // 100 is reserved for the full marker, so a computed level caps at 99.
              if (aux >= 100) progr = 99; else progr = aux;
            }
            else {
              progr = 0; //battery too low
            }

            gartaviaBattery = progr;
            gartaviaFirmware = readBuffer [8];
            correct = true;
          }
        }
        normerel_closeUsb ();

        if (correct)
        { deviceAttached = true; }
        else
        { deviceAttached = false; }
      }
      return correct;
    }

    //return the battery level of the gartaVia
    public int get_mOwBat () {
      return gartaviaBattery;
    }

    //return the firmware version of the gartaVia
    public int get_mOwFirm () {
      return gartaviaFirmware;
    }

    //function to load the firmware from the hexfile (synchronous)
    public bool ProgGartavia (string hexPath) {
      // When no device is attached this returns false without doing anything. Progress must have a
      // subscriber, since a null event throws here.
      if (deviceAttached) {
        if (normerel_information () != 0) {//get device information
          Progress (this, new ProgramEventArgs (PROGRESS_ERRORPRO));
          return false;
        }
        if (normerel_readhexfile (hexPath) != 0) {//read the HEX file
          Progress (this, new ProgramEventArgs (PROGRESS_ERRORPRO));
          return false;
        }
        if (normerel_prog () != 0) {//program the device
          Progress (this, new ProgramEventArgs (PROGRESS_ERRORPRO));
          return false;
        }
        if (normerel_verify () != 0) {//read back and verify
          Progress (this, new ProgramEventArgs (PROGRESS_ERRORPRO));
          return false;
        }
        Progress (this, new ProgramEventArgs (PROGRESS_COMPLETE));
        //finish device programming and exit	
        return true;
      }
      return false;
    }

    //thread function
    public bool Prog (string hexPath) {
      //we wait for the progress to be drawn in the program window
      Thread.Sleep (100);
      // Runs on a separate thread, so Progress handlers are called off the caller's thread and the
      // return value only means the thread was started.
      Thread thread = new Thread (() => ProgGartavia (hexPath));
      // Start the thread.
      thread.Start ();
      return true;
    }

    //connect and disconnect
    private bool normerel_connectUSB () {
      try {
        GartaviaUsbDev = MonoLibUsb.MonoUsbApi.OpenDeviceWithVidPid (sessionHandle, VENDOR_ID, PRODUCT_ID);
        if (GartaviaUsbDev == null)
          throw new Exception ("RFUSB Not Found.");

        // DetachKernelDriver's result is ignored; only a failed ClaimInterface is treated as
        // fatal.
        MonoLibUsb.MonoUsbApi.DetachKernelDriver (GartaviaUsbDev, 0);
        MonoLibUsb.MonoUsbApi.SetConfiguration (GartaviaUsbDev, 1);
        if (MonoLibUsb.MonoUsbApi.ClaimInterface (GartaviaUsbDev, 0) < 0) {
          deviceAttached = false;
          GartaviaUsbDev.Close ();
          return false;
        }
        deviceAttached = true;
        return true;
      }
      catch {
        deviceAttached = false;
        return false;
      }
    }

    private void normerel_closeUsb () {
      if (GartaviaUsbDev != null) {
        if (deviceAttached)
        {
          // Releases interface 0, the one normerel_connectUSB claimed.
          MonoLibUsb.MonoUsbApi.ReleaseInterface (GartaviaUsbDev, 0);
          GartaviaUsbDev.Close ();          // Close it!
        }
        GartaviaUsbDev = null;        // Free it!
      }
      deviceAttached = false;
    }

    //send a buffer to the gartaVia over the USB
    private int normerel_send (byte[] Data) {
      Int32 writeLength;
      // The transfer status is ignored; callers detect failure only by writeLength differing from
      // 64.
      MonoLibUsb.MonoUsbApi.BulkTransfer (GartaviaUsbDev, EP_WRITE, Data, numbytes, out writeLength, _TIMEOUT_WR);

      return writeLength;
    }

    //receive 64 bytes over the USB
    private int normerel_recv (out byte[] outarray) {
      Int32 ret;
      byte[] readBuffer = new byte[numbytes];

      MonoLibUsb.MonoUsbApi.BulkTransfer (GartaviaUsbDev, EP_READ, readBuffer, numbytes, out ret, _TIMEOUT_RD);
      outarray = readBuffer;
      return ret;
    }

    //function to load information about the device
    private int normerel_information () {
      byte[] writeBuffer = new byte[numbytes];

      if (normerel_connectUSB ()) { //open the USB connection


        writeBuffer [0] = QUERY_DEVICE; //to get the device information
        byte[] readBuffer;
        int wlen = normerel_send (writeBuffer);
        if (wlen != numbytes) {
          normerel_closeUsb ();
          return -1;
        }

        int rlen = normerel_recv (out readBuffer); //to receive the data
        if (rlen != numbytes) {
          normerel_closeUsb ();
          return -1;
        }

        normerel_closeUsb ();
        // normerel_closeUsb runs before parsing, so a -1 returned below leaves the device already
        // closed.
        regions = 0;

        Int32 i;
        UInt32 size;
        int j;

        // QUERY reply holds up to 6 region records of 9 bytes starting at byte 3: a type byte, a
        // 4-byte address and a 4-byte size (little-endian, from BitConverter on x86). A type of
        // 0xFF ends the list.
        for (i = 0; i < MAX_REGIONS; i++) {
          if (readBuffer [QR_MemRegion + (i * QR_sizeMemRegion)] == MEMORY_REGION_END) {//finished
            break;
          }

          //asigna regiones del device = RegionesDevice
          MemRegion [i] = new MemoryRegion();
          MemRegion [i].Type = readBuffer [QR_MemRegion + (i * QR_sizeMemRegion)];
          MemRegion [i].Address = BitConverter.ToUInt32 (readBuffer, QR_MemRegion + (i * QR_sizeMemRegion) + 1);
          MemRegion [i].Size = BitConverter.ToUInt32 (readBuffer, QR_MemRegion + (i * QR_sizeMemRegion) + QR_MemRegionSize);

          regions++;
        }

        byte mem = readBuffer [QR_DeviceFamily]; // device PIC18
        switch (mem) {
          case DEVICE_FAMILY_PIC18:
            bytes_addr = 1;
            break;
          default:
            return -1;			//device not supported
        }

        for (i = 0; i < regions; i++) {
          // Each buffer holds Size+1 bytes, pre-filled with 0xFF so bytes the hex file leaves
          // unset match erased flash during verify.
          ulong length = ((ulong)MemRegion [i].Size + 1) * bytes_addr;
          if (length > Int32.MaxValue || (ulong)MemRegion [i].Address + MemRegion [i].Size > UInt32.MaxValue) {
            return -1;
          }
          try {
            MemRegion [i].vData = new byte[length];
          }
          catch (OutOfMemoryException) {
            return -1;
          }
          if (MemRegion [i].vData == null) {
            return -1;
          }

          size = (MemRegion [i].Size + 1) * bytes_addr;
          for (j = 0; j < size; j++) {
            MemRegion [i].vData [j] = 0xff;
          }
        }

        bytes_pack = readBuffer [QR_bytesPacket];
        // Packet size must fit the 58-byte payload of a 64-byte packet (64 - 6 header bytes).
        if (bytes_pack == 0 || bytes_pack > COMMAND_DATA) {
          return -1;
        }
        return 0;
      }
      else
        return -1;
    }

    //erase the device program memory
    private int normerel_erase () {
      Int32 wlen;
      byte[] writeBuffer = new byte[numbytes];
      byte[] readBuffer;
      int progress = PROGRESS_ERASE;

      //erasing
      writeBuffer [0] = ERASE_DEVICE;
      wlen = normerel_send (writeBuffer);
      if (wlen != numbytes) {
        return -1;
      }

      // Polls up to 7 times at 500 ms (about 3.5 s); the first complete 64-byte reply to
      // QUERY_DEVICE is taken as the erase being done.
      for (int i = 0; i < MAX_WAIT; i++) {//wait to finish with timeout

        /*do I sleep the thread*/
        Thread.Sleep (500);

        /*Now we update the progress*/
        if (progress < PROGRESS_PROGRAM - PROGRESS_ERASE_A) progress += PROGRESS_ERASE_A;

        writeBuffer [0] = QUERY_DEVICE;
        if (normerel_send (writeBuffer) != numbytes) {
          continue;
        }

        if (normerel_recv (out readBuffer) == numbytes) { //wait to finish
          return 0;
        }
      }

      return -1;			//timeout
    }

    //reading the hex file
    private int normerel_readhexfile (string hexPath) {
      string line;
      string data;
      byte ba;
      UInt32 regionType = 0;//Identify the type of Memory
      byte datadec;
      UInt32 ubaseAddr = 0;
      UInt32 ubytecnt = 0;
      UInt32 ubaseLinear = 0;
      UInt32 paddrloc = 0;
      UInt32 uvalue = 0;
      UInt32 offset, offs;
      int check = 0;
      int hex_check = 0;
      Boolean erdat = false;

      Progress (this, new ProgramEventArgs (PROGRESS_HEX));

      max_address = 0;

      string[] lines = System.IO.File.ReadAllLines (hexPath);


      foreach (string l in lines) {
        // Any line not starting with ':', an empty one too, marks the file bad, so the next record,
        // or the end of the file, returns -1.
        if (l.Length == 0 || l [0] != ':') {
          erdat = true;
          continue;
        }

        line = l.Substring (1);

        ///:~ Segundo carácter es la longitud del registro 
        ubytecnt = UInt32.Parse (line.Substring (0, 2), System.Globalization.NumberStyles.HexNumber);
        //:~ Tercer y cuarto carácter es la compensación de 16 bits 
        ubaseAddr = UInt32.Parse (line.Substring (2, 4), System.Globalization.NumberStyles.HexNumber);
        //:~ Quinto y sexto carácter es el campo tipo, ?00? datos, ?01? fin del archivo
        regionType = UInt32.Parse (line.Substring (6, 2), System.Globalization.NumberStyles.HexNumber);
        //:~ El resto son los datos hexadecimales
        data = line.Substring (8, Convert.ToInt32 (ubytecnt * 2));
        //:~ Los últimos dos caracteres son el checksum
        hex_check = int.Parse (line.Substring (Convert.ToInt32 (ubytecnt * 2) + 8, 2), System.Globalization.NumberStyles.HexNumber);

        check = GenerateChecksum (line);
        if (check != hex_check) {
          Console.WriteLine ("ERROR: Checksum error");
          erdat = true;
        }
        if (!erdat) {
          switch (regionType) {
            case 0x04:// extended linear address record
              ubaseLinear = UInt32.Parse (data, System.Globalization.NumberStyles.HexNumber);
              break;
            case 0x00:// Data Record
              // Full address is the extended linear base (upper 16 bits) plus the record's 16-bit
              // offset. Example: base 0x0001, offset 0x2000 gives 0x00012000.
              paddrloc = (ubaseLinear << 16) + ubaseAddr;
              // max_address is the end of the highest record, so the program and verify loops
              // reach the tail of the last record.
              if (paddrloc + ubytecnt > max_address)
                max_address = paddrloc + ubytecnt;
              for (offset = 0; offset < regions; offset++) {
                uvalue = ((MemRegion [offset].Size + 1) * bytes_addr);
                // A record is copied only into the region whose [Address, Address+Size) window
                // holds it; bytes falling past the region's buffer (Size+1 bytes) are dropped by
                // the break below.
                if ((paddrloc >= (MemRegion [offset].Address) * bytes_addr) &&
                    (paddrloc < MemRegion [offset].Address + MemRegion [offset].Size * bytes_addr)) {
                  for (ba = 0; ba < ubytecnt; ba++) {
                    datadec = byte.Parse (data.Substring (ba * 2, 2), System.Globalization.NumberStyles.HexNumber);

                    offs = paddrloc - MemRegion [offset].Address * bytes_addr + ba;
                    if (offs < uvalue) MemRegion [offset].vData [offs] = datadec; else {
                      break;
                    }
                  }
                }
              }
              break;
          }
        }
        else {
          Console.WriteLine ("ERROR: Error in hex file somewhere\n");
          return -1;
        }
      }
      if (erdat) return -1;
      return 0;
    }

    private int normerel_prog () {
      uint address;
      byte p, n;
      ProgramDevice progdev = new ProgramDevice ();
      progdev.Data = new byte[COMMAND_DATA];
      byte i;
      double progres;

      if (normerel_connectUSB () == false)
        return -1;

      Progress (this, new ProgramEventArgs (PROGRESS_ERASE));
      // A failed erase, or an erase poll that timed out, stops the programming.
      if (normerel_erase () != 0) {		//erause the device program memory
        normerel_closeUsb ();
        return -1;
      }
      Progress (this, new ProgramEventArgs (PROGRESS_PROGRAM));

      for (p = 0; p < regions; p++) {
        if (MemRegion [p].Type == MEMORY_REGION_CONFIG) continue;

        address = MemRegion [p].Address;
        // Streams the region in packets of bytes_pack bytes, stopping at the region end or at
        // max_address, so the 0xFF-filled space past the image is never sent.
        while (address < (MemRegion [p].Address + MemRegion [p].Size) && (address < max_address)) {
          progdev.Command = PROGRAM_DEVICE;
          progdev.Address = address;
          for (n = 0; n < bytes_pack; n++) {
            // Data is right-aligned in the 58-byte payload: a full packet fills the last
            // bytes_pack slots of Data.
            progdev.Data[n + COMMAND_DATA - bytes_pack] = MemRegion[p].vData[address - MemRegion[p].Address];
            address++;
            if (address >= MemRegion[p].Address + MemRegion[p].Size) {
              // When the region ends mid-packet, the n bytes written so far are shifted to the end
              // of the payload and the front is zero-filled, so the packet stays right-aligned
              // with a short byte count.
              n++;/* adjust for 0 based indexing */
              for (i = 0; i < COMMAND_DATA; i++) {
                if (i < n)
                {
                  progdev.Data[COMMAND_DATA - i - 1] = progdev.Data[n + (COMMAND_DATA - bytes_pack) - i - 1];
                }
                else
                {
                  progdev.Data[COMMAND_DATA - i - 1] = 0;
                }
              }
              break;
            }

            /*we update the progress bar*/
            if (address % (256) == 0) {

              // Program phase maps address/max_address onto 32..64; events fire only every 256
              // bytes to limit event traffic.
              progres = PROGRESS_PROGRAM + ((double)address / max_address) * PROGRESS_PROGRAM_A;
              Progress(this, new ProgramEventArgs(Convert.ToInt32(progres)));

            }
          } //for n<bytespc

          progdev.BytesPerPacket = n;

          if (normerel_send (progdev.ToBytes ()) != numbytes) {
            normerel_closeUsb ();
            return -1;
          }
        } //while(address)
      } //for p<regions

      // PROGRAM_COMPLETE reuses the previous packet's address, count and data fields; only the
      // command byte changes.
      progdev.Command = PROGRAM_COMPLETE;
      if (normerel_send (progdev.ToBytes ()) != numbytes) {
        normerel_closeUsb ();
        return -1;
      }

      normerel_closeUsb ();
      return 0;
    }

    private int normerel_verify () {
      UInt32 address;
      ProgramDevice progdev;
      byte[] readBuffer;

      double progres;

      if (!normerel_connectUSB ())
        return -1;
      Progress (this, new ProgramEventArgs (PROGRESS_VERIFY));

      progdev.Data = new byte[COMMAND_DATA];
      byte i;

      for (byte p = 0; p < regions; p++) {
        if (MemRegion [p].Type == MEMORY_REGION_CONFIG) continue;

        address = MemRegion [p].Address;
        // The last packet of a region asks only for the bytes left in it, so they are read back
        // too.
        while ((address < MemRegion [p].Address + MemRegion [p].Size) && (address <= max_address)) {
          progdev.Command = GET_DATA;
          progdev.Address = address;
          progdev.BytesPerPacket = (byte)Math.Min (bytes_pack, MemRegion [p].Address + MemRegion [p].Size - address);

          if (normerel_send (progdev.ToBytes ()) != numbytes) {
            normerel_closeUsb ();
            return -1;
          }

          // Gives the device 10 ms to answer GET_DATA.
          Thread.Sleep (10);

          if (normerel_recv (out readBuffer) != numbytes) {
            normerel_closeUsb ();
            return -1;
          }

          for (i = 0; i < progdev.BytesPerPacket; i++) {
            // Reply payload starts at byte 6, the same header layout as ProgramDevice. Any single
            // mismatch aborts the verify with -1.
            if (MemRegion [p].vData [address - MemRegion [p].Address + i] != readBuffer [P_Data + i]) {
              normerel_closeUsb ();
              return -1;
            }
            if ((address + i) % (256) == 0) {

              // Verify phase maps onto 64..100 (64 + 36).
              progres = PROGRESS_VERIFY + (address / (double)max_address) * PROGRESS_VERIFY_A;
              Progress (this, new ProgramEventArgs (Convert.ToInt32 (progres)));
            }
          }

          address += (bytes_pack);
        }//while(address<...)
      }//for p<regions
      normerel_closeUsb ();
      return 0;

    }

    //generate the checksum
    private int GenerateChecksum (string line) {
      int li;
      int res1 = 0;
      int res2 = 0;
      int result = 0;

      // Sums the hex-digit pairs of the record without the 1-byte checksum field (the last two
      // chars plus one spare so the loop stops in time), then takes the two's complement mod 256.
      // The inner ++li advances past the low nibble, so each pass consumes one byte. Example:
      // record 02 0000 04 0000 sums to 6, giving a checksum of 250 (0xFA).
      for (li = 0; li < line.Length - 3; li++) {
        res1 = Hex2Dec (line [li]);
        res2 = Hex2Dec (line [++li]);

        result = result + res1 * 16 + res2;
      }

      result = result % 256;
      if (result != 0) result = 256 - result;

      return result;
    }

    /*Convert integer to char+char*/
    private char[] Int2Hex (int number) {
      char[] ch = { '0', '0' };
      // auxc is the high nibble and auxd the low nibble; for 0..255 both stay in 0..15, and
      // uppercase A-F comes from adding 55 ('A' - 10).
      int auxc = number / 16;
      int auxd = number - auxc * 16;

      if (auxc == 16) auxc = 0;
      if (auxc > 9) ch [0] = Convert.ToChar (auxc + DEC_TO_HEX); else ch [0] =
      Convert.ToChar (auxc + DEC_TO_CHAR);

      if (auxd == 16) auxd = 0;
      if (auxd > 9) ch [1] = Convert.ToChar (auxd + DEC_TO_HEX); else ch [1] =
      Convert.ToChar (auxd + DEC_TO_CHAR);

      return ch;
    }

    /*to convert hex char to decimal, (0-9 & A-F)*/
    private int Hex2Dec (char number) {
      int decim = 0;

      // Digits and A-F in either case map to values; any other char yields 0, which changes the
      // checksum result.
      number = Char.ToUpperInvariant (number);
      if (number >= '0' && number <= '9') decim = number - DEC_TO_CHAR;
      else if (number >= 'A' && number <= 'F') decim = number - DEC_TO_HEX;

      return decim;
    }
  }
}

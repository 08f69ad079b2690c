/*
 * Sends a file's bytes over a serial port. Arguments are port name, baud rate, file path, upload
 * mode, total seconds and chunk size; missing or unparsable values for the last three default to
 * "0", 2 and 1000. Mode "0" writes the file in one call, "1" writes one byte per call, and "2"
 * writes timed chunks. Any exception ends the run and prints its message.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
namespace SerialPortConsole
{
    class Program
    {
        public static SerialPort comSerial;
        public static void Main(string[] args)
        {
            try {
                string Sfullfilename = "";
                try { Sfullfilename = args[2].ToString(); }
                catch { }

                string selectUploadVersion = "0";
                try { selectUploadVersion = args[3].ToString(); }
                catch { selectUploadVersion = "0"; }

                int firmwareUploadTime = 2;
                try { firmwareUploadTime = Convert.ToInt32(args[4].ToString()); }
                catch { firmwareUploadTime = 2; }

                int byteUploadStep = 1000;
                try { byteUploadStep = Convert.ToInt32(args[5].ToString()); }
                catch { byteUploadStep = 1000; }

                string portname = "";
                try { portname = args[0].ToString(); }
                catch { }

                string portbaudrate = "";
                try { portbaudrate = args[1].ToString(); }
                catch { }

                // An empty baud-rate argument makes Convert.ToInt32 throw, which the outer handler
                // reports.
                if (comSerial == null) { comSerial = new SerialPort(portname, Convert.ToInt32(portbaudrate), Parity.None, 8, StopBits.One); }
                if (!comSerial.IsOpen) { comSerial.Open(); System.Threading.Thread.Sleep(100); }
                byte[] dosyabayt = System.IO.File.ReadAllBytes(Sfullfilename);

                // A mode other than "0", "1" or "2" sends nothing, but the port is still opened
                // and closed.
                if (selectUploadVersion.ToString().Trim() == "0")
                {
                    comSerial.Write(dosyabayt, 0, dosyabayt.Length);
                    System.Threading.Thread.Sleep(100);
                }
                if (selectUploadVersion.ToString().Trim() == "1")
                {
                    foreach (byte b in dosyabayt) { comSerial.Write(new byte[] { b }, 0, 1); }
                    System.Threading.Thread.Sleep(100);
                }
                if (selectUploadVersion.ToString().Trim() == "2")
                {
                    // With 2 seconds, 5000 bytes and step 1000, there are 5 chunks and 2000 / 5 =
                    // 400 ms after each. Math.Max keeps a file smaller than one step from dividing
                    // by zero.
                    int chunkDelayMsec = firmwareUploadTime * 1000 / Math.Max(1, dosyabayt.Length / byteUploadStep);
                    for (int i = 0; i < dosyabayt.Length; i += byteUploadStep)
                    {
                        // The last chunk is shorter when the length is not a multiple of the step.
                        int cs = Math.Min(byteUploadStep, dosyabayt.Length - i);
                        comSerial.Write(dosyabayt, i, cs);
                        System.Threading.Thread.Sleep(chunkDelayMsec);
                    }
                    System.Threading.Thread.Sleep(100);
                }

                comSerial.Close();
                
                // Errors from Dispose are ignored.
                try { comSerial.Dispose(); } catch { }
            } catch (Exception hata) { Console.WriteLine(hata.Message); }
        }
        static void WaitForKey()
        {
            Console.WriteLine("Press any key to exit...");
            Console.ReadKey();
        }
    }
}

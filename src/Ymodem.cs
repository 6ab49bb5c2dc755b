/*
 * Sends a firmware image to a bootloader over a serial port with YMODEM, using 1024-byte blocks
 * and CRC-16. EnterUploadMenu has to succeed first: it opens the port if needed, can switch a
 * running application into its upload mode, then selects the menu entry and waits for the
 * receiver's 'C'. YmodemUploadFile then sends the header block 0, the data blocks, EOT and an
 * empty block 0. It reports percent progress and the final result through events whose sender
 * carries the value. Failures set ErrorText instead of throwing.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Ymodem
{
public class Ymodem
{
    /// <summary>
    /// YMODEM control bytes: 'C' is the receiver's request for CRC mode, and PAD fills the unused
    /// tail of the last data block.
    /// </summary>
    private const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15, CRC = (byte)'C', PAD = 0x1A;
    private const int BlockSize = 1024, MaxRetries = 10;
    public string PortName { get; set; }
    public int BaudRate { get; set; }
    /// <summary>
    /// The application is addressed at DeviceBaudRate and the bootloader at BaudRate;
    /// EnterUploadMenu switches between them on the same port.
    /// </summary>
    public int DeviceBaudRate { get; set; }
    public string FileName { get; set; }
    public string Path { get; set; }
    /// <summary>
    /// When true, the image comes from Memory and Path is not read.
    /// </summary>
    public bool streamdata { get; set; }
    public MemoryStream Memory { get; set; }
    public SerialPort SerialPort { get; set; }
    public string ErrorText { get; set; }
    /// <summary>
    /// The sender is the value itself, a boxed int percent or a boxed bool result, with
    /// EventArgs.Empty as the arguments.
    /// </summary>
    public event EventHandler NowDownloadProgressEvent;
    public event EventHandler DownloadResultEvent;

    public bool EnterUploadMenu(bool fromApplication = false)
    {
        try
        {
            // A port that is already open, such as the one SerialCommunication holds, is reused as
            // it is.
            if (SerialPort == null || !SerialPort.IsOpen)
            {
                SerialPort = new SerialPort(PortName, BaudRate) { NewLine = "\r\n" };
                SerialPort.Open();
            }
            // This one-second timeout also bounds each read inside WaitFor.
            SerialPort.ReadTimeout = 1000;
            if (fromApplication)
            {
                SerialPort.BaudRate = DeviceBaudRate;
                // The command goes out at the application rate; a missing "Ready" is ignored after
                // the timeout so the menu step still runs.
                SerialPort.WriteLine("7329");
                try { SerialPort.ReadTo("Ready"); } catch (TimeoutException) { }
            }
            SerialPort.BaudRate = BaudRate;
            // The line of 'a' characters and the menu choice "1" are sent at the bootloader rate.
            SerialPort.WriteLine(new string('a', 60));
            SerialPort.WriteLine("1");
            // Makes up to three waits; a NAK or a one-second silence each count as one miss.
            for (int wait = 0; wait < 3; wait++)
            {
                if (WaitFor(CRC) == CRC)
                {
                    return true;
                }
            }
            ErrorText = "The bootloader did not ask for the file";
        }
        catch (Exception ex)
        {
            ErrorText = ex.Message;
        }
        return false;
    }

    public void YmodemUploadFile()
    {
        bool result = false;
        try
        {
            byte[] image = streamdata ? Memory.ToArray() : File.ReadAllBytes(Path);
            var header = new byte[128];
            // The header holds the name, a NUL and the decimal length, zero-filled to 128 bytes:
            // "update" with 3000 bytes gives "update\03000". A name that does not fit makes CopyTo
            // throw, which ends as a failed result.
            Encoding.ASCII.GetBytes($"{FileName}\0{image.Length}").CopyTo(header, 0);
            // Drops stale input so the wait for the header's ACK sees only the reply to it.
            SerialPort.DiscardInBuffer();
            result = SendBlock(SOH, 0, header);
            // Stops at the first block that is not acknowledged. 3000 bytes give blocks 1 to 3,
            // and the last holds 952 bytes and 72 PAD bytes.
            for (int sent = 0; result && sent < image.Length; sent += BlockSize)
            {
                var data = new byte[BlockSize];
                int count = Math.Min(BlockSize, image.Length - sent);
                Array.Copy(image, sent, data, 0, count);
                for (int i = count; i < BlockSize; i++)
                {
                    data[i] = PAD;
                }
                // The block number is sent/1024+1 cut to a byte, so it wraps from 255 to 0 as
                // YMODEM numbering does.
                result = SendBlock(STX, (byte)(sent / BlockSize + 1), data);
                if (result)
                {
                    // Integer percent: for 3000 bytes the events give 34, 68 and 100. An empty
                    // image sends no data block and raises no progress event.
                    NowDownloadProgressEvent?.Invoke((sent + count) * 100 / image.Length, EventArgs.Empty);
                }
            }
            // Short-circuits, so EOT goes out only after every block is acknowledged, and the
            // empty block 0 only after EOT is acknowledged.
            result = result && SendEndOfTransfer() && SendBlock(SOH, 0, new byte[128]);
        }
        catch (Exception ex)
        {
            ErrorText = ex.Message;
            result = false;
        }
        // Raised once on every path, including after an exception.
        DownloadResultEvent?.Invoke(result, EventArgs.Empty);
    }

    private bool SendBlock(byte start, byte number, byte[] data)
    {
        // The layout is start byte, number, its complement, data, then CRC high and low bytes: 133
        // bytes for 128 data bytes, 1029 for 1024.
        var block = new byte[data.Length + 5];
        block[0] = start;
        block[1] = number;
        block[2] = (byte)~number;
        data.CopyTo(block, 3);
        ushort crc = Crc16(data);
        block[block.Length - 2] = (byte)(crc >> 8);
        block[block.Length - 1] = (byte)crc;
        // Resends the whole block up to ten times; a NAK or a one-second silence fails one try, so
        // a silent receiver costs about ten seconds.
        for (int retry = 0; retry < MaxRetries; retry++)
        {
            SerialPort.Write(block, 0, block.Length);
            if (WaitFor(ACK) == ACK)
            {
                return true;
            }
        }
        ErrorText = $"Block {number} was not acknowledged";
        return false;
    }

    // the receiver answers the first EOT with NAK and the second with ACK
    private bool SendEndOfTransfer()
    {
        for (int retry = 0; retry < MaxRetries; retry++)
        {
            SerialPort.Write(new[] { EOT }, 0, 1);
            if (WaitFor(ACK) == ACK)
            {
                return true;
            }
        }
        ErrorText = "End of transfer was not acknowledged";
        return false;
    }

    // reads until the expected byte or a NAK arrives; 0 when nothing comes within the read timeout
    private byte WaitFor(byte expected)
    {
        try
        {
            while (true)
            {
                // Other bytes are skipped, such as the 'C' a receiver sends after acknowledging
                // the header, so the wait can outlast the read timeout while bytes keep coming.
                int received = SerialPort.ReadByte();
                if (received == expected || received == NAK)
                {
                    return (byte)received;
                }
            }
        }
        catch (TimeoutException)
        {
            return 0;
        }
    }

    /// <summary>
    /// CRC-16 with polynomial 0x1021, initial value 0 and most significant bit first, the XMODEM
    /// form; "123456789" gives 0x31C3. It covers only the data, not the start byte or the number
    /// bytes.
    /// </summary>
    private static ushort Crc16(byte[] data)
    {
        ushort crc = 0;
        foreach (byte b in data)
        {
            crc ^= (ushort)(b << 8);
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
        }
        return crc;
    }
}
}

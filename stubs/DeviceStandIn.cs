// Stand-in for the unit on the serial line (a smart charger, an ECU, a dyno or an EV dyno, and its bootloader),
// which can't be had here. It answers on the far end of the socat pty pair as ../shared/device-contract.md says.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Stubs
{
public class DeviceStandIn
{
    private const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15;
    private static readonly Dictionary<string, string> Query = new Dictionary<string, string>
    { ["SmartCharger"] = "1602", ["Ecu"] = "1616", ["Dyno"] = "4002", ["DynoLease"] = "4002", ["EvDyno"] = "6002" };
    private static readonly Dictionary<string, string> Answer = new Dictionary<string, string>
    { ["SmartCharger"] = "9602", ["Ecu"] = "9616", ["Dyno"] = "1002", ["DynoLease"] = "1012", ["EvDyno"] = "7002" };

    public string Kind, Model, Version, SerialNumber, DateCode, Uuid;
    public bool Bootloader, FactoryReset;
    // a unit that is switched off: it takes in what comes and answers nothing
    public bool Silent;
    public byte[] LastImage;
    private string newVersion;
    // one stream each way: a FileStream that one thread reads while another writes repeats what it wrote
    private readonly FileStream reader, writer;
    private readonly BlockingCollection<byte> input = new BlockingCollection<byte>();

    public DeviceStandIn(string path, string kind, string model, string version, string serialNumber, string dateCode, string uuid)
    {
        reader = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        writer = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        Kind = kind; Model = model; Version = version; SerialNumber = serialNumber; DateCode = dateCode; Uuid = uuid;
        new Thread(ReadLine) { IsBackground = true }.Start();
        new Thread(Run) { IsBackground = true }.Start();
    }

    private void ReadLine()
    {
        var buffer = new byte[4096];
        int count;
        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
        {
            foreach (var b in buffer.Take(count))
            {
                input.Add(b);
            }
        }
    }

    private void Run()
    {
        var command = new StringBuilder();
        while (true)
        {
            byte b = input.Take();
            if (Silent)
            {
                command.Clear();
            }
            else if (b == '\n')
            {
                if (Bootloader)
                {
                    AnswerBootloader(command.ToString());
                }
                else
                {
                    AnswerApplication(command.ToString());
                }
                command.Clear();
            }
            else if (b != '\r')
            {
                command.Append((char)b);
            }
        }
    }

    private void AnswerApplication(string command)
    {
        if (command.TrimEnd(';') == Query[Kind])
        {
            Send($"{Answer[Kind]};{Model};" + (Kind == "Ecu" ? $"{SerialNumber};" : "") + $"FW {Version}");
        }
        else if (command == "260c")
        {
            FactoryReset = true;
            Send("1A00");
        }
        else if (command == "7329")
        {
            Send("Ready");
            Bootloader = true;
        }
        else if (command.Length > 0 && command.Trim('a').Length == 0)
        {
            Bootloader = true;
        }
    }

    private void AnswerBootloader(string command)
    {
        switch (command)
        {
            case "c":
                Send("Ready");
                break;
            case "3":
                Send($"SN:{SerialNumber}\r\nDC:{DateCode}\r\nUUID:{Uuid}");
                break;
            case "2":
                Bootloader = false;
                Version = newVersion ?? Version;
                newVersion = null;
                break;
            case "1":
                ReceiveFile();
                break;
        }
    }

    // YMODEM receive with CRC-16; gives up after ten silent seconds
    private void ReceiveFile()
    {
        var image = new MemoryStream();
        newVersion = null;
        int size = -1, expected = 0, endings = 0, silence = 0;
        while (silence < 10 && !Silent)
        {
            int start = Next();
            if (start < 0)
            {
                silence++;
                if (size < 0)
                {
                    Write((byte)'C');
                }
                continue;
            }
            silence = 0;
            if (start == EOT)
            {
                Write(endings++ == 0 ? NAK : ACK);
                if (endings == 2)
                {
                    Write((byte)'C');
                }
                continue;
            }
            if (start != SOH && start != STX)
            {
                continue;
            }
            var block = new byte[(start == SOH ? 128 : 1024) + 4];
            int got = 0;
            while (got < block.Length && (start = Next()) >= 0)
            {
                block[got++] = (byte)start;
            }
            if (Silent)
            {
                return;
            }
            var data = block.Skip(2).Take(block.Length - 4).ToArray();
            int crc = block[block.Length - 2] << 8 | block[block.Length - 1];
            int number = block[0];
            if (got < block.Length || block[1] != (byte)~block[0] || crc != Crc16(data) || number != (endings == 2 ? 0 : expected & 0xFF))
            {
                Write(NAK);
            }
            else if (endings == 2)
            {
                LastImage = image.ToArray().Take(size).ToArray();
                var firstLine = Encoding.ASCII.GetString(LastImage).Split('\n')[0].TrimEnd('\r');
                newVersion = firstLine.StartsWith("FW ") ? firstLine.Substring(3) : null;
                Write(ACK);
                Send(newVersion != null ? "Update OK" : "Update failed");
                return;
            }
            else if (expected == 0 && size < 0)
            {
                size = int.Parse(Encoding.ASCII.GetString(data).Split('\0')[1].Split(' ')[0]);
                expected = 1;
                Write(ACK);
                Write((byte)'C');
            }
            else
            {
                image.Write(data, 0, data.Length);
                expected++;
                Write(ACK);
            }
        }
    }

    private int Next()
    {
        return input.TryTake(out byte b, 1000) ? b : -1;
    }

    private void Send(string text)
    {
        Write(Encoding.ASCII.GetBytes(text + "\r\n"));
    }

    private void Write(params byte[] bytes)
    {
        writer.Write(bytes, 0, bytes.Length);
        writer.Flush();
    }

    private static int Crc16(byte[] data)
    {
        int crc = 0;
        foreach (byte b in data)
        {
            crc ^= b << 8;
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 0x8000) != 0 ? (crc << 1 ^ 0x1021) & 0xFFFF : crc << 1 & 0xFFFF;
            }
        }
        return crc;
    }
}
}

/*
 * Reads a serial-connected device's model, firmware version and hardware UUID, asks an update
 * server whether a different firmware exists, downloads the image over TCP and sends it to the
 * device with YMODEM. The Check button runs CheckUpdate, which fills the model, UUID and status
 * labels and records the old version; when the server offers another version it records the new
 * one and enables Update. The Update button runs UpdateExecute, which builds an encrypted request
 * from the label texts, fetches the file through TCPClient and passes the bytes to
 * UploadStringToDevice. The upload runs on a background thread whose progress and result events
 * are marshalled back to the form. A successful upload sets UpdateSuccess, after which a caller
 * can poll the restarted device with CheckUpdateSuccess, so the steps must run in the order
 * Connect, Check, Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.IO.Ports;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Management;
using System.Timers;
using System.Threading;
using Ymodem;
using System.Security.Policy;

namespace ApplicationUpdater
{
public class DeviceUpdater : Form
{
    /// <summary>
    /// Rate for normal command traffic with the device; it is static, so every instance shares it,
    /// and it is passed to Ymodem as its DeviceBaudRate.
    /// </summary>
    public static int DeviceBaudRate { get; set; } = 57600;
    /// <summary>
    /// Rate used while sending the bootloader sequence in CheckUpdate, and the BaudRate given to
    /// Ymodem for uploads.
    /// </summary>
    public static int BootloaderBaudRate { get; set; } = 115200;
    /// <summary>
    /// Path of the file last chosen in UploadFileToDevice; UploadFileResult deletes this file after
    /// a successful transfer.
    /// </summary>
    private string filepath;
    /// <summary>
    /// Both delegates are used with Invoke to move Ymodem event results onto the form's thread.
    /// </summary>
    private delegate void DownloadFinish(bool finish);
    private delegate void NowDownloadProgress(int nowValue);
    private SerialPort serialName;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Serial link used for every read and write in this form; only the parameterless constructor
    /// creates its own.
    /// </summary>
    public SerialCommunication serialCommunication { get; set; }
    /// <summary>
    /// Set only by UploadFileResult after a successful transfer; CheckUpdateSuccess returns false
    /// at once while it is false.
    /// </summary>
    public bool UpdateSuccess { get; set; }
    public Boolean UpdateAvailable { get; set; }
    /// <summary>
    /// Parsed from the device reply during CheckUpdate; only the SmartCharger path compares it,
    /// with NewVersion.
    /// </summary>
    public Version OldVersion { get; set; }
    public Version NewVersion { get; set; }
    /// <summary>
    /// String forms used by the ECU, Dyno and EvDyno paths, which compare reply text instead of
    /// parsed versions.
    /// </summary>
    public string OldVersionString { get; set; }
    public string NewVersionString { get; set; }
    /// <summary>
    /// Set by CheckUpdate to "nolease" or "lease" depending on which expected reply answered;
    /// CheckUpdateSuccess uses it to pick the reply to wait for.
    /// </summary>
    public string Dynotype { get; set; }

    /// <summary>
    /// Chooses the query commands, reply prefixes and server request used throughout; stays
    /// DynoUpdater unless the two-argument constructor sets it.
    /// </summary>
    public UpdaterType updaterType = UpdaterType.DynoUpdater;
    public enum UpdaterType
    {
        SmartChargerUpdater, EcuUpdater, DynoUpdater, EvDynoUpdater
    }
    /// <summary>
    /// Creates its own serial link and disables Check and Update; button3_Click enables Check once
    /// a port is open.
    /// </summary>
    public DeviceUpdater()
    {
        this.InitializeComponent();
        this.serialCommunication = new SerialCommunication();
        this.Load += OnLoad;
        this.FormClosing += OnClosed;
        button1.Enabled = false; button2.Enabled = false;
    }
    /// <summary>
    /// Uses the caller's serial link and leaves the buttons in their designer state, so Check and
    /// Update start enabled.
    /// </summary>
    public DeviceUpdater(SerialCommunication com)
    {
        serialCommunication = com;
        this.InitializeComponent();
        this.Load += OnLoad;
        this.FormClosing += OnClosed;

    }

    public DeviceUpdater (SerialCommunication com, UpdaterType type)
    {
        updaterType = type;
        serialCommunication = com;
        this.InitializeComponent();
        this.Load += OnLoad;
        this.FormClosing += OnClosed;
      

    }
    /// <summary>
    /// Polls the device after an upload, once per second, for waitTimeSecond + 1 attempts because
    /// the loop bound is inclusive (10 gives 11 tries). Each pass reopens the port at the device
    /// rate if needed, drains pending text, sends the same two-command sequence CheckUpdate sends
    /// at the bootloader rate, then queries the firmware version and compares it with the version
    /// the server offered. With factoryReset, a further command is sent after a match, and only on
    /// the SmartCharger and ECU paths.
    /// </summary>
    public bool CheckUpdateSuccess(int waitTimeSecond, bool factoryReset = false)
    {
        if (!UpdateSuccess)
        {
            return false;
        }
        for (int second = 0; second <= waitTimeSecond; second++)
        {
            string existing = "";
            if (serialCommunication.SerialClientHandler == null || !serialCommunication.SerialClientHandler.IsOpen)
            {
                serialCommunication.TryConnectSerial(DeviceBaudRate, 1, StopBits.One, Parity.None, 8);
            }
            try
            {
                // ReadExisting drains whatever the device printed since restarting; a read failure
                // leaves existing empty and the pass continues.
                existing = serialCommunication.SerialClientHandler.ReadExisting();
            }
            catch { }
            // Text containing "failed" ends the check with false at once, after sending the
            // two-command sequence.
            if (existing.Contains("failed"))
            {
                try
                {
                    serialCommunication.WriteCommandTimeout("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", 1000, 500, string.Empty, 2);
                }
                catch { }
                try
                {
                    serialCommunication.WriteCommandTimeout("2", 1000, 500, string.Empty, 2);
                }
                catch { }
                return false;
            }
            try
            {
                serialCommunication.WriteCommandTimeout("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", 1000, 500, string.Empty, 2);
            }
            catch { }
            try
            {
                serialCommunication.WriteCommandTimeout("2", 1000, 500, string.Empty, 2);
            }
            catch { }
            // Any exception from the query or from parsing (too few fields, missing token, bad
            // version) is swallowed, and the loop waits and retries.
            try
            {
                switch (updaterType)
                {
                    case UpdaterType.SmartChargerUpdater:
                        string[] chargerReply = serialCommunication.ReadCommandTimeout("1602", 1000, 500, "9602").Split(';');
                        if (chargerReply[0] == "9602")
                        {
                            // The version is the second whitespace-separated token of the third
                            // field; a field such as "X 1.2.3" gives 1.2.3, compared as a Version.
                            var chargerVersion = Version.Parse(chargerReply[2].Trim().Split(new char[] { '\r', '\n', ' ' })[1]);
                            // Version equality compares every component, so 1.2 and 1.2.0 do not
                            // match.
                            if (NewVersion == chargerVersion)
                            {
                                if (factoryReset)
                                {
                                    try
                                    {
                                        Thread.Sleep(500);
                                        serialCommunication.WriteCommandTimeout("260c", 2000, 500, "1A00", 2);
                                    }
                                    catch { }
                                }
                                return true;
                            }
                            return false;
                        }
                        break;
                    case UpdaterType.EcuUpdater:
                        string[] ecuReply = serialCommunication.ReadCommandTimeout("1616", 1000, 500, "9616").Split(';');
                        if (ecuReply[0] == "9616")
                        {
                            // The ECU version sits in the fourth field and is matched by
                            // containment in NewVersionString, not by equality.
                            var ecuVersion = ecuReply[3].Trim().Split(new char[] { '\r', '\n', ' ' })[1];
                            if (NewVersionString.Contains(ecuVersion))
                            {
                                if (factoryReset)
                                {
                                    try
                                    {
                                        Thread.Sleep(500);
                                        serialCommunication.WriteCommandTimeout("260c", 2000, 500, "1A00", 2);
                                    }
                                    catch { }
                                }
                                return true;
                            }
                            return false;
                        }
                        break;
                    case UpdaterType.DynoUpdater:
                        string[] dynoReply = null;
                        // The reply prefix to expect depends on which variant answered during
                        // CheckUpdate.
                        if (Dynotype == "nolease")
                        {
                            dynoReply = serialCommunication.ReadCommandTimeout("4002", 1000, 500, "1002").Split(';');
                        }
                        else if (Dynotype == "lease")
                        {
                            dynoReply = serialCommunication.ReadCommandTimeout("4002", 1000, 500, "1012").Split(';');
                        }
                        if (dynoReply[0] == "1002" || dynoReply[0] == "1012")
                        {
                            var dynoVersion = dynoReply[2].Trim().Split(new char[] { '\r', '\n', ' ' })[1];
                            // The Dyno path returns on the first parsed reply, match or not, and
                            // never sends the factory-reset command.
                            return NewVersionString.Contains(dynoVersion);
                        }
                        break;
                    case UpdaterType.EvDynoUpdater:
                        string[] evDynoReply = serialCommunication.ReadCommandTimeout("6002", 1000, 500, "7002").Split(';');
                        if (evDynoReply[0] == "7002")
                        {
                            var evDynoVersion = evDynoReply[2].Trim().Split(new char[] { '\r', '\n', ' ' })[1];
                            return NewVersionString.Contains(evDynoVersion);
                        }
                        break;
                }
            }
            catch { }
            // This one-second pause sets the pace, so waitTimeSecond is roughly the total wait in
            // seconds.
            Thread.Sleep(1000);
        }
        return false;
    }
    /// <summary>
    /// Does its whole exchange inside the constructor: it connects to the update server on a fixed
    /// port, sends the request text, and reads either one reply of up to 128 bytes or a
    /// length-prefixed file. Callers read reply, replyFile and timeout after construction returns.
    /// The exchange is blocking, so when it runs from a button handler the form stops responding
    /// until it ends.
    /// </summary>
    public class TCPClient
    {
        #region Private Fields
        private const string IpString = "192.168.10.100";

        private const int Port = 33501;
        string m_fileName;
        public string reply;
        /// <summary>
        /// Set on any exception, or when a file transfer runs out of receive rounds; callers show
        /// "Connection to Server Timeout" when it is set.
        /// </summary>
        public bool timeout=false;
        bool fileTransferRequest;
        public byte[] replyFile;
        /// <summary>
        /// Socket receive timeout in milliseconds; divided by 1000 it also gives the number of
        /// one-second rounds allowed for a file.
        /// </summary>
        int timeoutValue = 1000;
        int timeoutReceive = 5;
        #endregion Private Fields
        public TCPClient(string fileName, int timeout = 1000,bool fileTransfer = false)
        {
            m_fileName = fileName;
            timeoutValue = timeout;
            fileTransferRequest = fileTransfer;
            ClientThreadStart();
        }
        void ClientThreadStart()
        {
            Socket client = null;
            try
            {
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                {
                    ReceiveTimeout = timeoutValue,
                };
                // The host comes from the UPDATER_SERVER_HOST environment variable when set; the
                // first resolved address is used.
                IPAddress[] ipAddress = Dns.GetHostAddresses(Environment.GetEnvironmentVariable("UPDATER_SERVER_HOST") ?? "smartcharger.update.example");
                client.Connect(new IPEndPoint(ipAddress[0],Port));
                byte[] input;

                // Sent as ASCII; callers append CRLF themselves.
                client.Send(System.Text.Encoding.ASCII.GetBytes(m_fileName));
                // In file mode the first receive of up to 128 bytes is a decimal ASCII length
                // header; TrimEnd strips trailing zero bytes and IntFromDecimalAscii parses the
                // rest, so "2048" followed by zeros gives 2048.
                int length = 128;
                timeoutReceive = timeoutValue / 1000;
                if (fileTransferRequest)
                {  
                    input = new byte[length];
                    client.Receive(input);
                    length = DeviceUpdater.IntFromDecimalAscii(DeviceUpdater.TrimEnd(input));
                    var received = new byte[length];
                    input = new byte[length];
                    int bytesCopied = 0;
                    // Each chunk is copied in at offset bytesCopied. After every chunk the loop
                    // sleeps one second and counts down timeoutReceive; with 10000 ms the count
                    // starts at 10, so the eleventh receive aborts if the file is still
                    // incomplete. The sleep also follows the final chunk.
                    while (bytesCopied < length)
                    {

                        var numOfBytesReceived = client.Receive(received);

                        received.Take(numOfBytesReceived)
                               .ToArray()
                               .CopyTo(input, bytesCopied);

                        bytesCopied += numOfBytesReceived;
                        if (timeoutReceive == 0 && bytesCopied < length)
                        {
                            client.Close();
                            timeout = true;
                            return;
                        }
                        Task.Delay(1000).Wait();
                        timeoutReceive--;
                    }
                }
                else
                {
                    // Single receive into a 128-byte buffer; unused trailing bytes stay zero and
                    // become NUL characters in reply.
                    input = new byte[length];
                    client.Receive(input);
                }
                client.Close();
                if(fileTransferRequest)
                {
                    // replyFile is null only when the header gave length zero, including an
                    // all-zero header.
                    replyFile = input.Length > 0 ? input : null;
                }
                else
                {
                    reply = System.Text.Encoding.ASCII.GetString(input);
                }
                
            }
            catch 
            {
                // Any failure (DNS, connect, receive timeout, non-digit header) leaves reply and
                // replyFile unset and marks timeout.
                client?.Close();
                timeout = true;
            }
        }
    }
    /// <summary>
    /// Rijndael with 128-bit block and key in CBC mode with PKCS7 padding. The key string's UTF-8
    /// bytes are cut or zero-filled to 16 bytes, and those same bytes serve as key and IV; the
    /// output is Base64.
    /// </summary>
    public class Encryption
    {
        public static string EncryptText(string data, string key)
        {

            System.Security.Cryptography.RijndaelManaged rij = new System.Security.Cryptography.RijndaelManaged()
            {
                Mode = System.Security.Cryptography.CipherMode.CBC,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128
            };
            // A 20-byte key keeps its first 16 bytes; a 5-byte key is followed by 11 zero bytes.
            var sessionKey = System.Text.Encoding.UTF8.GetBytes(key);
            var key3 = new byte[16];
            var klen = sessionKey.Length;
            if (klen > key3.Length)
            {
                klen = key3.Length;
            }
            Array.Copy(sessionKey, key3, klen);
            rij.Key = key3;
            rij.IV = key3;
            var encryptor = rij.CreateEncryptor();
            var dataByteArray = System.Text.Encoding.UTF8.GetBytes(data);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(dataByteArray, 0, dataByteArray.Length));
        }
        /// <summary>
        /// Reverses EncryptText with the same key derivation; any failure (bad Base64, wrong key,
        /// bad padding) is swallowed and gives an empty string.
        /// </summary>
        public static string DecryptText(string data, string key)
        {
            string plaintext = "";
            try
            {
                System.Security.Cryptography.RijndaelManaged rij = new System.Security.Cryptography.RijndaelManaged()
                {
                    Mode = System.Security.Cryptography.CipherMode.CBC,
                    Padding = System.Security.Cryptography.PaddingMode.PKCS7,
                    KeySize = 128,
                    BlockSize = 128
                };
                var encryptedBytes = Convert.FromBase64String(data);
                var sessionKey = System.Text.Encoding.UTF8.GetBytes(key);
                var key3 = new byte[16];
                var klen = sessionKey.Length;
                if (klen > key3.Length)
                {
                    klen = key3.Length;
                }
                Array.Copy(sessionKey, key3, klen);
                rij.Key = key3;
                rij.IV = key3;
                var dataByteArray = rij.CreateDecryptor().TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                plaintext = System.Text.Encoding.UTF8.GetString(dataByteArray);
            }
            catch (Exception ex)
            {

            }
            return plaintext;
        }
    }
    /// <summary>
    /// Called from Ymodem callback threads as well as the UI thread; Invoke blocks the caller until
    /// the form's thread has applied the change.
    /// </summary>
    private void WriteTextEnable(Control control, bool enabled)
    {
        if (control.InvokeRequired)
        {
            this.Invoke(new Action(() =>
            {
                control.Enabled = enabled;
            }));
        }
        else
        {
            control.Enabled = enabled;
        }
    }
    /// <summary>
    /// Same marshalling as WriteTextEnable, for a label's text.
    /// </summary>
    private void WriteTextSafe(Label control, string text)
    {
        if (control.InvokeRequired)
        {
            this.Invoke(new Action(() =>
            {
                control.Text = text;
            }));
        }
        else
        {
            control.Text = text;
        }
    }
    
    /// <summary>
    /// Sends "2" when the form closes, then closes the port; the close runs after the write whether
    /// the write succeeded or threw.
    /// </summary>
    private void OnClosed(object sender, EventArgs eventArgs)
    {
        try
        {
        serialCommunication.WriteCommandTimeout("2",500,100);
        }
        catch(Exception ex)
        {
            if (serialCommunication.SerialClientHandler != null)
            {
                serialCommunication.SerialClientHandler.Close();
            }
        }
        if (serialCommunication.SerialClientHandler != null)
        {
            serialCommunication.SerialClientHandler.Close();
        }
    }
    
    /// <summary>
    /// Appends the product version to the title, lists ports from FindSerialPort, and binds
    /// label5's text to ConnectionStatus so it follows the link state.
    /// </summary>
    private void OnLoad(object sender, EventArgs eventArgs)
    {
        var ports = SerialPort.GetPortNames();
        this.Text = $"{this.Text} v.{Application.ProductVersion}";
        comboBox1.DataSource = serialCommunication.FindSerialPort();
        BindControl("Text", label5,serialCommunication, "ConnectionStatus");
    }
    private void Connect(string portName)
    {
        SerialPort client = new SerialPort(portName);
        if (!client.IsOpen)
        {
            client.BaudRate = DeviceBaudRate;
            client?.Open();
        }

    }
    
    /// <summary>
    /// function to open connection to the selected bluetooth device port and get UID and Model
    /// </summary>
    
    private void CheckUpdate(UpdaterType updaterType)
    {
        
        try
        {
            // Both buttons stay disabled during the check; Check is re-enabled at the end, and
            // Update only when the server offers another version.
            button2.Enabled = false; button1.Enabled = false;
            
            // A missing serial handler throws here, and the outer catch just re-enables Check.
            serialCommunication.SerialClientHandler.NewLine = "\r\n";
            if (!serialCommunication.SerialClientHandler.IsOpen)
            {
                serialCommunication.TryConnectSerial(DeviceBaudRate, 1, StopBits.One, Parity.None, 8);
            }
            // GetUpdateParameter later removes the first 10 characters of these labels, so the
            // prefixes "Model   : " and "UUID    : " must stay exactly 10 characters long.
            WriteTextSafe(label6, $"Model   : ");
            WriteTextSafe(label2, $"UUID    : ");
            WriteTextSafe(label1, $"");
            string parameterUpdate = "";
            // enter bootloader to find hw UUID
            try
            {
                // Switches to the bootloader rate, sends the long sequence and then "2", ignoring
                // failures of either, and returns to the device rate before querying.
                serialCommunication.TryConnectSerial(BootloaderBaudRate, 1, StopBits.One, Parity.None, 8);
                try
                {
                    serialCommunication.WriteCommandTimeout("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", 1000, 500);
                    Task.Delay(50).Wait();
                }
                catch { }
                try
                {
                    serialCommunication.WriteCommandTimeout("2", 1000, 500);
                }
                catch { }
                serialCommunication.TryConnectSerial(DeviceBaudRate, 1, StopBits.One, Parity.None, 8);
                // Each case queries model and version and builds parameterUpdate, the text sent to
                // the server as Model;…, ModelECU;… or ModelDyno;….
                switch (updaterType)
                {
                    case UpdaterType.EcuUpdater:
                        string[] replyArgs = serialCommunication.ReadCommandTimeout("1616", 500, 100, "9616").Split(';');
                        if(replyArgs.Length>3)
                        {
                            var newLine = Environment.NewLine;
                            WriteTextSafe(label6, $"Model   : {replyArgs[1]}" + newLine + $"{replyArgs[2]}" + newLine + $"{replyArgs[3]}");
                            parameterUpdate = $"ModelECU;{replyArgs[1]};{replyArgs[2]};{replyArgs[3]}";
                            // The ECU version is the second token of the fourth field; a field
                            // such as "X 2.1" gives 2.1.
                            var lineFW = replyArgs[3].Trim().Split(new char[] { ' ', '\r', '\n' });
                            OldVersionString = lineFW[1];
                            
                        }
                        break;
                    case UpdaterType.DynoUpdater:
                        string reply = "";
                        // The query first expects reply "1002"; if that throws, it retries
                        // expecting "1012", and Dynotype records which one was used.
                        Task.Delay(200).Wait();
                        try
                        {

                            reply = serialCommunication.ReadCommandTimeout("4002", 500, 100, "1002");
                            Dynotype = "nolease";
                        }
                        catch (Exception ex)
                        {
                            if (reply == "")
                            {
                                reply = serialCommunication.ReadCommandTimeout("4002", 500, 100, "1012");
                                Dynotype = "lease";
                            }
                        }
                      


                        string[] dynReplyArgs = reply.Split(';');
                        if (dynReplyArgs.Length > 2)
                        {
                            WriteTextSafe(label6, $"Model   : {dynReplyArgs[1]} {dynReplyArgs[2]}");
                            parameterUpdate = $"ModelDyno;{dynReplyArgs[1]};{dynReplyArgs[2]};";
                            var lineFW = dynReplyArgs[2].Trim().Split(new char[] { ' ', '\r', '\n' });
                            var oldFirmwareVersion = lineFW[1];

                            // A token that is not a version makes Version.Parse throw; the outer
                            // catch then shows Error for model and UUID.
                            OldVersion = Version.Parse(oldFirmwareVersion);
                            OldVersionString = oldFirmwareVersion;
                        }
                        break;
                    case UpdaterType.SmartChargerUpdater:
                        // The SmartCharger path sets only OldVersion, not OldVersionString.
                        replyArgs = serialCommunication.ReadCommandTimeout("1602", 500, 100, "9602").Split(';');
                        if (replyArgs.Length > 2)
                        {
                            WriteTextSafe(label6, $"Model   : {replyArgs[1]} {replyArgs[2]}");
                            parameterUpdate = $"Model;{replyArgs[1]};{replyArgs[2]};";
                            var lineFW = replyArgs[2].Trim().Split(new char[] { ' ', '\r', '\n' });
                            OldVersion = Version.Parse(lineFW[1]);
                        }
                        break;
                    case UpdaterType.EvDynoUpdater:
                        Task.Delay(200).Wait();
                        // Unlike the other queries, this command carries a trailing semicolon.
                        replyArgs = serialCommunication.ReadCommandTimeout("6002;", 500, 100, "7002").Split(';');
                        if (replyArgs.Length > 2)
                        {
                            WriteTextSafe(label6, $"Model   : {replyArgs[1]} {replyArgs[2]}");
                            parameterUpdate = $"ModelDyno;{replyArgs[1]};{replyArgs[2]};";
                            var lineFW = replyArgs[2].Trim().Split(new char[] { ' ', '\r', '\n' });
                            var oldFirmwareVersion = lineFW[1];

                            OldVersion = Version.Parse(oldFirmwareVersion);
                            OldVersionString = oldFirmwareVersion;
                        }
                        break;
                }
                
                // UUID read: "7329", then "c" expecting Ready, then "3" returns a block whose
                // non-empty lines are split on ':'. Any exception falls back to the bootloader
                // rate without "7329".
                try
                {
                    // connect to UUID regardless the bluetooth says
                    serialCommunication.WriteCommandTimeout("7329", 500, 10, "Ready");

                    if (serialCommunication.WriteCommandTimeout("c", 500, 10, "Ready"))
                    {
                        
                        var readUpdate = serialCommunication.ReadCommandTimeout("3", 500, 100, false);
                        string[] args = readUpdate.Split(new char[]
                        {'\r', '\n' });
                        args = args.Where(x => !String.IsNullOrEmpty(x)).ToArray();
                        if(args.Length>2)
                        {
                            var sn = args[0].Split(':')[1];
                            var dc = args[1].Split(':')[1];
                            var uuid = args[2].Split(':')[1];
                            
                            // Only the third line's text after the first colon is shown;
                            // "UUID:AB12" gives AB12, and text after a second colon is dropped.
                            WriteTextSafe(label2, $"UUID    : {uuid}");
                        }
                        serialCommunication.WriteCommandTimeout("2", 500, 10);
                    }
                }
                catch (Exception ex)
                {
                    // if error, reconnect at the bootloader baud rate for a unit not equipped with UUID in bootloader
                    
                    serialCommunication.TryConnectSerial(BootloaderBaudRate, 1, StopBits.One, Parity.None, 8);
                    // Fallback at the bootloader rate, with the same command order and parsing as
                    // above.
                    if (serialCommunication.WriteCommandTimeout("c", 500, 10, "Ready"))
                    {
                        
                        var readUpdate = serialCommunication.ReadCommandTimeout("3", 500, 100, false);
                        string[] args = readUpdate.Split(new char[]
                        {'\r', '\n' });
                        args = args.Where(x => !String.IsNullOrEmpty(x)).ToArray();
                        if (args.Length > 2)
                        {
                            var sn = args[0].Split(':')[1];
                            var dc = args[1].Split(':')[1];
                            var uuid = args[2].Split(':')[1];

                            WriteTextSafe(label2, $"UUID    : {uuid}");
                        }
                        serialCommunication.WriteCommandTimeout("2", 500, 10);
                    }
                }
            }
            catch (Exception ex)
            {
                // After any failure parameterUpdate may still be empty, but the server query below
                // runs anyway.
                WriteTextSafe(label6, $"Model   : Error");
                WriteTextSafe(label2, $"UUID    : Error");
            }
            // continue if device back at COM port
            try
            {
                // The server is asked only when the ping succeeds, with a 5000 ms receive timeout.
                if (CheckForInternetConnection())
                {
                    TCPClient tCPClient = null;

                    tCPClient = new TCPClient(parameterUpdate + "\r\n", 5000, false);

                    if (!String.IsNullOrEmpty(tCPClient.reply))
                    {
                        WriteTextSafe(label1, tCPClient.reply);

                        if (label1.Text.Contains("Update Available to Version"))
                        {
                            // The fifth space-separated token is the version: "Update Available to
                            // Version 1.4.0" splits into Update, Available, to, Version, 1.4.0,
                            // and index 4 is 1.4.0.
                            var firmwareVersion = label1.Text.Trim().Split(new char[] { ' ', '\r', '\n' })[4];
                            switch (updaterType)
                            {
                                case UpdaterType.EcuUpdater:
                                    NewVersionString = firmwareVersion;
                                    // The ECU, Dyno and EvDyno paths enable Update on any string
                                    // difference, including an older version; the SmartCharger
                                    // path enables it only when the parsed version is greater.
                                    if (NewVersionString != OldVersionString)
                                    {
                                        button2.Enabled = true;
                                    }

                                    
                                    break;
                                case UpdaterType.SmartChargerUpdater:
                                   
                                    NewVersion = Version.Parse(firmwareVersion);
                                    
                                    if (NewVersion > OldVersion)
                                    {
                                        button2.Enabled = true;
                                    }
                                    break;
                                case UpdaterType.DynoUpdater:
                                    NewVersionString = firmwareVersion;
                                    if (NewVersionString != OldVersionString)
                                    {
                                        button2.Enabled = true;
                                    }
                                    break;
                                case UpdaterType.EvDynoUpdater:
                                    // Evdyno Checkupdate
                                    NewVersionString = firmwareVersion;
                                    if (NewVersionString != OldVersionString)
                                    {
                                        button2.Enabled = true;
                                    }
                                    break;

                            }
                        }
                    }
                    // A timeout message replaces whatever reply text was shown.
                    if (tCPClient.timeout) { WriteTextSafe(label1, $"Connection to Server Timeout"); }
                    
                }
                else
                {
                    WriteTextSafe(label1, $"No Internet Connection");
                }
            }
            catch (Exception ex)
            {
              
            }

            // Check is re-enabled on every path, including when the server query fails.
            WriteTextEnable(button1, true);

        }
        catch (Exception ex)
        {
            WriteTextEnable(button1, true);
        }
    }
    /// <summary>
    /// Picks the fetch method by device type. A null file shows Update Error and re-enables both
    /// buttons; otherwise the upload goes on in the background, and UploadFileResult restores the
    /// controls.
    /// </summary>
    private void UpdateExecute(UpdaterType updaterType)
    {
        label1.Text = "Update in Progress";
        button1.Enabled = false;
        button2.Enabled = false;
        try
        {
            byte[] update = null;
            switch (updaterType)
            {
                case UpdaterType.SmartChargerUpdater:
                    update = FetchFileFromServer();
                    break;
                case UpdaterType.EcuUpdater:
                    update = FetchFileFromServerEcu();
                    break;
                case UpdaterType.DynoUpdater:
                    update = FetchFileFromServerDyno();
                    break;
                case UpdaterType.EvDynoUpdater:
                    update = FetchFileFromServerEvDyno();
                    break;
            }
            if (update != null)
            {
                UploadStringToDevice(update);
            }
            else
            {
                WriteTextEnable(button1, true);
                WriteTextEnable(button2, true);
                WriteTextSafe(label1, "Update Error");
            }

        }
        catch (Exception ex)
        {
            WriteTextSafe(label1, "Update Error");
            WriteTextEnable(button1, true);
            WriteTextEnable(button2, true);
        }
    }
    /// <summary>
    /// Sends "UpdateRequest:" plus the encrypted uid:model text in file mode with a 10000 ms
    /// timeout; the other fetch methods differ only in prefix and in using GetUpdateParameterEcu,
    /// which gives the same text.
    /// </summary>
    private byte[] FetchFileFromServer()
    {
        var data = GetUpdateParameter();
        if (CheckForInternetConnection())
        {
            TCPClient tCPClient = null;

            tCPClient = new TCPClient("UpdateRequest:"+data + "\r\n", 10000,true);

            if (tCPClient.replyFile != null)
            {
                WriteTextSafe(label1, "Update in Progress");
                return tCPClient.replyFile;
            }
            // When no file arrived and no timeout was flagged, null is returned silently and
            // UpdateExecute shows Update Error.
            if (tCPClient.timeout) { WriteTextSafe(label1, $"Connection to Server Timeout"); }

        }
        else
        {
            // A failed ping is also reported as a server timeout.
            WriteTextSafe(label1, $"Connection to Server Timeout");
        }
        return null;
    }
    /// <summary>
    /// Same exchange with the "UpdateRequestEcu:" prefix.
    /// </summary>
    private byte[] FetchFileFromServerEcu()
    {
        var data = GetUpdateParameterEcu();
        if (CheckForInternetConnection())
        {
            TCPClient tCPClient = null;

            tCPClient = new TCPClient("UpdateRequestEcu:" + data + "\r\n", 10000, true);

            if (tCPClient.replyFile!=null)
            {
                WriteTextSafe(label1, "Update in Progress");
                return tCPClient.replyFile;
            }
            if (tCPClient.timeout) { WriteTextSafe(label1, $"Connection to Server Timeout"); }

        }
        else
        {
            WriteTextSafe(label1, $"Connection to Server Timeout");
        }
        return null;
    }
    /// <summary>
    /// Same exchange with the "UpdateRequestDyno:" prefix.
    /// </summary>
    private byte[] FetchFileFromServerDyno()
    {
        var data = GetUpdateParameterEcu();
        if (CheckForInternetConnection())
        {
            TCPClient tCPClient = null;

            tCPClient = new TCPClient("UpdateRequestDyno:" + data + "\r\n", 10000, true);

            if (tCPClient.replyFile != null)
            {
                WriteTextSafe(label1, "Update in Progress");
                return tCPClient.replyFile;
            }
            if (tCPClient.timeout) { WriteTextSafe(label1, $"Connection to Server Timeout"); }

        }
        else
        {
            WriteTextSafe(label1, $"Connection to Server Timeout");
        }
        return null;
    }
    /// <summary>
    /// Same exchange with the "UpdateRequestEvDyno:" prefix.
    /// </summary>
    private byte[] FetchFileFromServerEvDyno()
    {
        var data = GetUpdateParameterEcu();
        if (CheckForInternetConnection())
        {
            TCPClient tCPClient = null;

            tCPClient = new TCPClient("UpdateRequestEvDyno:" + data + "\r\n", 10000, true);

            if (tCPClient.replyFile != null)
            {
                WriteTextSafe(label1, "Update in Progress");
                return tCPClient.replyFile;
            }
            if (tCPClient.timeout) { WriteTextSafe(label1, $"Connection to Server Timeout"); }

        }
        else
        {
            WriteTextSafe(label1, $"Connection to Server Timeout");
        }
        return null;
    }
    /// <summary>
    /// Streams the downloaded image from memory. EnterUploadMenu(true) runs on the calling thread
    /// over the already open serial port, and only if it succeeds is the upload thread started. On
    /// refusal the event handlers are removed so a later attempt does not attach them twice, and
    /// Update stays disabled.
    /// </summary>
    private void UploadStringToDevice(byte[] filestream)
    {
        try
        {
            WriteTextEnable(button1, false);
            WriteTextEnable(button2, false);
            WriteTextEnable(button3, false);
            WriteTextEnable(comboBox1, false);
            Ymodem.Ymodem ymodem = new Ymodem.Ymodem();
            // With no port selected, the default Ymodem without port settings is used.
            if (comboBox1.SelectedIndex > -1)
            {
                 ymodem = new Ymodem.Ymodem()
                {
                    PortName = serialCommunication.BluetoothGetCOMonly(comboBox1.SelectedItem.ToString()),
                    BaudRate = BootloaderBaudRate,
                    DeviceBaudRate = DeviceUpdater.DeviceBaudRate,
                    FileName = "update",
                    streamdata = true,
                    Memory = new MemoryStream(filestream),
                };
            }
            
            // The thread is created first but started only after the handlers and port are set, so
            // events are wired before the transfer begins.
            Thread uploadThread = new Thread(ymodem.YmodemUploadFile);
            ymodem.NowDownloadProgressEvent += NowDownloadProgressEvent;
            ymodem.DownloadResultEvent += DownloadFinishEvent;
            ymodem.SerialPort = serialCommunication.SerialClientHandler;
            if (ymodem.EnterUploadMenu(true))
            {
                uploadThread.Start();
            }
            else
            {
                ymodem.NowDownloadProgressEvent -= NowDownloadProgressEvent;
                ymodem.DownloadResultEvent -= DownloadFinishEvent;
                if (!String.IsNullOrEmpty(ymodem.ErrorText))
                {
                    WriteTextSafe(label1, ymodem.ErrorText);
                }
                else
                {
                    WriteTextSafe(label1, "Error, Try Again");
                }
                WriteTextEnable(button1, true);
                WriteTextEnable(button3, true);
                WriteTextEnable(comboBox1, true);


            }
        }
        catch
        {
            WriteTextEnable(button1, true);
           
            WriteTextEnable(button3, true);
            WriteTextEnable(comboBox1, true);
        }
    }
    /// <summary>
    /// Same flow as UploadStringToDevice but from a file path, with errors shown in message boxes;
    /// recording filepath lets UploadFileResult delete the file after success.
    /// </summary>
    private void UploadFileToDevice(string filename)
    {
        try
        {
            button1.Enabled = false;
            button2.Enabled = false;
            button3.Enabled = false;
            comboBox1.Enabled = false;
            Ymodem.Ymodem ymodem = new Ymodem.Ymodem();
            if (comboBox1.SelectedIndex > -1)
            {
                ymodem = new Ymodem.Ymodem()
                {
                    Path = filename,
                    PortName = serialCommunication.BluetoothGetCOMonly(comboBox1.SelectedItem.ToString()),
                    BaudRate = BootloaderBaudRate,
                    DeviceBaudRate = DeviceUpdater.DeviceBaudRate,
                    FileName = Path.GetFileName(filename)
                };
            }
            Thread uploadThread = new Thread(ymodem.YmodemUploadFile);
            ymodem.NowDownloadProgressEvent += NowDownloadProgressEvent;
            ymodem.DownloadResultEvent += DownloadFinishEvent;
            filepath = filename;
            ymodem.SerialPort = serialCommunication.SerialClientHandler;
            if (ymodem.EnterUploadMenu())
            {
                uploadThread.Start();
            }
            else
            {
                ymodem.NowDownloadProgressEvent -= NowDownloadProgressEvent;
                ymodem.DownloadResultEvent -= DownloadFinishEvent;
                if (!String.IsNullOrEmpty(ymodem.ErrorText))
                {
                    MessageBox.Show(ymodem.ErrorText);
                }
                else
                {
                    MessageBox.Show("Error, Try Again");
                }
                button1.Enabled = true;
                button3.Enabled = true;
                comboBox1.Enabled = true;

            }
        }
        catch
        {

        }
    }
    private void UpdateByOpenFile()
    {
        OpenFileDialog ofd = new OpenFileDialog();
        // Only files with the .updt extension are offered.
        ofd.Filter = "UpdateFile (*.updt)|*.updt";
        ofd.Title = "Select Update File";

        if (ofd.ShowDialog() == DialogResult.OK)
        {
            var filename = ofd.FileName;
            UploadFileToDevice(filename);
        }
    }
    /// <summary>
    /// Replaces any existing bindings on the control; OnPropertyChanged updates it as soon as the
    /// source raises a change.
    /// </summary>
    private void BindControl(string property, System.Windows.Forms.Control control, object dataSource, string source)
    {

        System.Windows.Forms.Binding dataBinding;
        dataBinding = new System.Windows.Forms.Binding(property, dataSource, source);
        dataBinding.ControlUpdateMode = System.Windows.Forms.ControlUpdateMode.OnPropertyChanged;

        control.DataBindings.Clear();
        control.DataBindings.Add(dataBinding);
    }
    private void SaveUUIDtoFile()
    {


        // Runs only when the UUID label holds more than its 10-character prefix; it saves the same
        // encrypted text that is sent to the server.
        if (label2.Text.Length > 10)
        {
            var text = GetUpdateParameter();
            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                Filter = "Text Files (*.txt)|*.txt",
                DefaultExt = ".txt",
                Title = "Save Update Request",
                RestoreDirectory = true,
            })
            {
                saveFileDialog.AddExtension = true;
                saveFileDialog.DefaultExt = ".txt";
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    var sw = new StreamWriter(saveFileDialog.OpenFile());
                    sw.Write(text);
                    sw.Close();
                    MessageBox.Show("OK");
                }
            }

        }
    }
    /// <summary>
    /// A single ICMP ping with a 32-byte buffer and 3 s timeout to UPDATER_PING_HOST when set; true
    /// only for IPStatus.Success. Send can throw instead of returning, for example on an
    /// unresolvable host, and callers' catch blocks handle that.
    /// </summary>
    public static bool CheckForInternetConnection()
    {
        Ping myPing = new Ping();
        String host = Environment.GetEnvironmentVariable("UPDATER_PING_HOST") ?? "8.8.8.8";
        byte[] buffer = new byte[32];
        int timeout = 3000;
        PingOptions pingOptions = new PingOptions();
        PingReply reply = myPing.Send(host, timeout, buffer, pingOptions);
        myPing.Dispose();
        
        if(reply.Status == IPStatus.Success)
        {
            return true;
        }
        else { return false; }
    }
    /// <summary>
    /// Ymodem passes the progress value as sender; a value outside progressBar1's range (0 to 100
    /// by default) throws inside UploadFileProgress and is swallowed here.
    /// </summary>
    private void NowDownloadProgressEvent(object sender, EventArgs e)
    {
        try
        {
            int nowValue = Convert.ToInt32(sender);
            NowDownloadProgress nowDownloadProgress = new NowDownloadProgress(UploadFileProgress);
            this.Invoke(nowDownloadProgress, new object[] { nowValue });
        }
        catch { }
    }
    private void UploadFileProgress(int count)
    {
        if (progressBar1 != null)
        {
            progressBar1.Value = count;
        }
    }
    /// <summary>
    /// The result arrives as a boxed bool in sender, and the unboxing cast throws for anything
    /// else.
    /// </summary>
    private void DownloadFinishEvent(object sender, EventArgs e)
    {
        bool result = (bool)sender;
        DownloadFinish downloadFinish = new DownloadFinish(UploadFileResult);
        this.Invoke(downloadFinish, new object[] { result });
    }
    /// <summary>
    /// Runs on the form's thread. Success sets UpdateSuccess, deletes the picked file if it exists
    /// and closes the form; failure sends "a" and then "2" and keeps the form open for another try.
    /// </summary>
    private void UploadFileResult(bool result)
    {
        WriteTextEnable(button1, true);
        WriteTextEnable(button3, true);
        WriteTextEnable(comboBox1, true);
        if (result)
        {
            MessageBox.Show("download successful");
            this.UpdateSuccess = true;
            progressBar1.Value = 0;
            try
            {
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
            catch { }
            Close();
        }
        else
        {
            serialCommunication.WriteCommandTimeout("a", 500, 250);
            serialCommunication.WriteCommandTimeout("2", 500, 250);
            MessageBox.Show("download failed");
            progressBar1.Value = 0;
        }
    }
    /// <summary>
    /// Cuts trailing zero bytes: {0x31, 0x32, 0, 0} becomes {0x31, 0x32}, and an all-zero array
    /// becomes empty because FindLastIndex returns -1.
    /// </summary>
    public static byte[] TrimEnd(byte[] array)
    {
        int lastIndex = Array.FindLastIndex(array, b => b != 0);

        Array.Resize(ref array, lastIndex + 1);

        return array;
    }
    /// <summary>
    /// Weights each digit by a power of ten from the right: "305" gives 3·100 + 0·10 + 5 = 305. An
    /// empty array gives 0, and any non-digit byte throws, which TCPClient treats as a timeout.
    /// </summary>
    private static int IntFromDecimalAscii(byte[] bytes)
    {
        int res = 0;
        for (int i = 0; i < bytes.Length; ++i)
        {
            if (bytes[i] < '0' || bytes[i] > '9')
                throw new ArgumentException("Non-digit character present", nameof(bytes));
            int e = bytes.Length - i - 1;
            int num = bytes[i] - '0';
            res += num * (int)Math.Pow(10, e);
        }

        return res;
    }
    /// <summary>
    /// Opens the selected port at the device rate and enables Check only if the port is then open.
    /// </summary>
    private void button3_Click(object sender, EventArgs e)
    {
        if (comboBox1.SelectedItem != null)
        {
            serialCommunication.connect(comboBox1.SelectedItem.ToString(), DeviceBaudRate);
            if (serialCommunication.SerialClientHandler.IsOpen)
            {
                button1.Enabled = true;
            }

        }
    }
    public void Close_Serial()
    {
        serialCommunication.closeSerial();
    }

    /// <summary>
    /// Update button; runs the download and upload for the current updaterType.
    /// </summary>
    private void button2_Click(object sender, EventArgs e)
    {

        UpdateExecute(updaterType);
     
    }

    /// <summary>
    /// Check button; reads the device and asks the server.
    /// </summary>
    private void button1_Click(object sender, EventArgs e)
    {
        CheckUpdate(updaterType);
        

    }

    private void button4_Click_1(object sender, EventArgs e)
    {
        UpdateByOpenFile();
    }

    private void button5_Click(object sender, EventArgs e)
    {
        SaveUUIDtoFile();
    }

    /// <summary>
    /// Returns an empty string while label2 is shorter than 10 characters, such as its initial
    /// "UUID". Otherwise it removes the 10-character prefixes, trims only spaces (newlines in a
    /// multi-line ECU model stay), copies the UUID to the clipboard and encrypts uid:model; "UUID
    /// : X1" gives X1.
    /// </summary>
    private string GetUpdateParameter()
    {
        if (label2.Text.Length < 10) { return ""; }
        string uid = label2.Text.Remove(0, 10).Trim(new char[] { ' ' });

        System.Windows.Forms.Clipboard.SetText(uid);
        string model = label6.Text.Remove(0, 10).Trim(new char[] { ' ' });
        return Encryption.EncryptText(uid + ":" + model, "ENCRYPTION_KEY_PLACEHOLDER");
    }
    /// <summary>
    /// Gives the same result as GetUpdateParameter; the ECU, Dyno and EvDyno fetches call this one.
    /// </summary>
    private string GetUpdateParameterEcu()
    {
        if (label2.Text.Length < 10) { return ""; }
        string uid = label2.Text.Remove(0, 10).Trim(new char[] { ' ' });

        System.Windows.Forms.Clipboard.SetText(uid);
        string model = label6.Text.Remove(0, 10).Trim(new char[] { ' ' });
        return Encryption.EncryptText(uid + ":" + model, "ENCRYPTION_KEY_PLACEHOLDER");
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Lays out status labels in the left columns, a button stack in the right column (Connect,
    /// Check, Update, Update from File, Save Request) and the progress bar across the bottom row.
    /// </summary>
    private void InitializeComponent()
    {
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // button2
            // 
            this.button2.AutoSize = true;
            this.button2.Location = new System.Drawing.Point(3, 76);
            this.button2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(135, 33);
            this.button2.TabIndex = 10;
            this.button2.Text = "Update";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.AutoSize = true;
            this.button1.Location = new System.Drawing.Point(3, 39);
            this.button1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(135, 33);
            this.button1.TabIndex = 9;
            this.button1.Text = "Check";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label2, 2);
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(3, 60);
            this.label2.MinimumSize = new System.Drawing.Size(0, 33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(415, 33);
            this.label2.TabIndex = 7;
            this.label2.Text = "UUID";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.tableLayoutPanel1);
            this.toolStripContainer1.ContentPanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(568, 262);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new System.Drawing.Size(568, 262);
            this.toolStripContainer1.TabIndex = 11;
            this.toolStripContainer1.Text = "toolStripContainer1";
            this.toolStripContainer1.TopToolStripPanelVisible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label6, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.comboBox1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label5, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.progressBar1, 0, 6);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.95726F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 85.04273F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(568, 262);
            this.tableLayoutPanel1.TabIndex = 18;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Location = new System.Drawing.Point(3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(75, 28);
            this.label4.TabIndex = 12;
            this.label4.Text = "Serial COM";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label6, 2);
            this.label6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label6.Location = new System.Drawing.Point(3, 44);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(415, 16);
            this.label6.TabIndex = 17;
            this.label6.Text = "Model";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label1, 2);
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(3, 93);
            this.label1.MinimumSize = new System.Drawing.Size(0, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(415, 33);
            this.label1.TabIndex = 6;
            this.label1.Text = " ";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBox1
            // 
            this.comboBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(84, 2);
            this.comboBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(334, 24);
            this.comboBox1.TabIndex = 11;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label5, 2);
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Location = new System.Drawing.Point(3, 28);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(415, 16);
            this.label5.TabIndex = 14;
            this.label5.Text = "Serial Status";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.button3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.button1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.button2, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.button4, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.button5, 0, 4);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(424, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 5;
            this.tableLayoutPanel1.SetRowSpan(this.tableLayoutPanel2, 6);
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(141, 107);
            this.tableLayoutPanel2.TabIndex = 18;
            // 
            // button3
            // 
            this.button3.AutoSize = true;
            this.button3.Location = new System.Drawing.Point(3, 2);
            this.button3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(135, 33);
            this.button3.TabIndex = 13;
            this.button3.Text = "Connect";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.AutoSize = true;
            this.button4.Location = new System.Drawing.Point(3, 113);
            this.button4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(135, 33);
            this.button4.TabIndex = 15;
            this.button4.Text = "Update from File";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click_1);
            // 
            // button5
            // 
            this.button5.AutoSize = true;
            this.button5.Location = new System.Drawing.Point(3, 150);
            this.button5.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(135, 33);
            this.button5.TabIndex = 16;
            this.button5.Text = "Save Request";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // progressBar1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.progressBar1, 3);
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBar1.Location = new System.Drawing.Point(3, 234);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(562, 25);
            this.progressBar1.TabIndex = 19;
            // 
            // DeviceUpdater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(568, 262);
            this.Controls.Add(this.toolStripContainer1);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceUpdater";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Device Updater";
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

    }

    /// <summary>
    /// button3 is Connect, button1 Check, button2 Update, button4 Update from File, button5 Save
    /// Request; label6 shows the model, label2 the UUID, label1 the server status and label5 the
    /// connection status.
    /// </summary>
    private System.Windows.Forms.Button button3;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button4;
    private System.Windows.Forms.Button button5;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.ToolStripContainer toolStripContainer1;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ComboBox comboBox1;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    private System.Windows.Forms.ProgressBar progressBar1;
}
}

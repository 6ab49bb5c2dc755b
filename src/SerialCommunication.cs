/*
 * Wraps one SerialPort for line-based command and reply exchanges. connect replaces any earlier
 * port and opens the new one through TryConnectSerial, and every outcome is reported by setting
 * ConnectionStatus, which raises both change events. Every command goes out through Write, which
 * sends a CR LF line and then blocks for the given delay. Replies are read by ReadLineTimeout
 * against one overall deadline. connect must succeed before any read or write, because those use
 * SerialClientHandler directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace ApplicationUpdater
{
public class SerialCommunication : INotifyPropertyChanged
{
    private string connectionStatus = "";
    public event PropertyChangedEventHandler PropertyChanged;
    // the change event that Mono's bindings listen to
    public event EventHandler ConnectionStatusChanged;
    public SerialPort SerialClientHandler { get; set; }
    public string ConnectionStatus
    {
        get { return connectionStatus; }
        set
        {
            connectionStatus = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionStatus)));
            ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    public List<string> FindSerialPort()
    {
        return SerialPort.GetPortNames().ToList();
    }
    /// <summary>
    /// Keeps the text before the first space, so "COM7 (Standard Serial over Bluetooth link)" gives
    /// "COM7"; a name with no space is returned whole.
    /// </summary>
    public string BluetoothGetCOMonly(string item)
    {
        return item.Split(' ')[0];
    }
    public void connect(string portName, int baudRate)
    {
        // Closes the earlier port so that a second connect does not leave its handle open.
        SerialClientHandler?.Close();
        // NewLine makes WriteLine end commands with CR LF and makes ReadLine split on it;
        // ReadLineTimeout replaces this ReadTimeout before each read.
        SerialClientHandler = new SerialPort(BluetoothGetCOMonly(portName), baudRate) { NewLine = "\r\n", ReadTimeout = 500 };
        // Makes one attempt with 8 data bits, no parity and one stop bit.
        TryConnectSerial(baudRate, 1, StopBits.One, Parity.None, 8);
    }
    public void TryConnectSerial(int baudRate, int retry, StopBits stopBits, Parity parity, int dataBits)
    {
        // A failed attempt leaves its message in ConnectionStatus and no exception leaves the
        // method, so callers must check the port or the status; a retry of 0 makes no attempt and
        // leaves the status unchanged.
        for (int attempt = 1; attempt <= retry; attempt++)
        {
            try
            {
                SerialClientHandler.Close();
                SerialClientHandler.BaudRate = baudRate;
                SerialClientHandler.StopBits = stopBits;
                SerialClientHandler.Parity = parity;
                SerialClientHandler.DataBits = dataBits;
                SerialClientHandler.Open();
                ConnectionStatus = $"Connected to {SerialClientHandler.PortName} at {baudRate}";
                return;
            }
            catch (Exception ex)
            {
                ConnectionStatus = $"{SerialClientHandler.PortName}: {ex.Message}";
            }
        }
    }
    /// <summary>
    /// Never returns false: with an empty expected it returns true without reading, and a timeout
    /// on the last attempt propagates. With retry 2, the first TimeoutException is swallowed and
    /// the command is sent again, and the second is rethrown.
    /// </summary>
    public bool WriteCommandTimeout(string command, int timeout, int delay, string expected = "", int retry = 1)
    {
        for (int attempt = 1; ; attempt++)
        {
            Write(command, delay);
            if (String.IsNullOrEmpty(expected))
            {
                return true;
            }
            try
            {
                // Accepts a line that contains the expected text anywhere, while
                // ReadCommandTimeout needs it at the start.
                ReadLineTimeout(timeout, line => line.Contains(expected));
                return true;
            }
            catch (TimeoutException) when (attempt < retry) { }
        }
    }
    public string ReadCommandTimeout(string command, int timeout, int delay, string expected)
    {
        Write(command, delay);
        return ReadLineTimeout(timeout, line => line.StartsWith(expected));
    }
    /// <summary>
    /// With readLine false it returns only what arrived during the delay, or "" if nothing did, so
    /// the delay must cover the reply.
    /// </summary>
    public string ReadCommandTimeout(string command, int timeout, int delay, bool readLine)
    {
        Write(command, delay);
        if (readLine)
        {
            return ReadLineTimeout(timeout, line => true);
        }
        return SerialClientHandler.BytesToRead > 0 ? SerialClientHandler.ReadExisting() : "";
    }
    public void closeSerial()
    {
        SerialClientHandler?.Close();
        ConnectionStatus = "Disconnected";
    }
    private void Write(string command, int delay)
    {
        SerialClientHandler.WriteLine(command);
        Thread.Sleep(delay);
    }
    // polls the port line by line until a line matches or the timeout has passed
    private string ReadLineTimeout(int timeout, Func<string, bool> match)
    {
        var deadline = DateTime.Now.AddMilliseconds(timeout);
        while (DateTime.Now < deadline)
        {
            // Each ReadLine gets only the time left, at least 1 ms: with a 1000 ms timeout and a
            // non-matching line after 400 ms, the next read gets about 600 ms. A ReadLine that
            // runs out throws the port's own TimeoutException, which callers see like the final
            // one.
            SerialClientHandler.ReadTimeout = Math.Max(1, (int)(deadline - DateTime.Now).TotalMilliseconds);
            var line = SerialClientHandler.ReadLine();
            // Lines that don't match, such as output from earlier commands, are dropped.
            if (match(line))
            {
                return line;
            }
        }
        throw new TimeoutException($"No reply to the command on {SerialClientHandler.PortName}");
    }
}
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ApplicationUpdater;
using Xunit;

namespace DeviceUpdaterTests
{
// Check and Update from the program's start, against the device and update-server stand-ins
public class UpdateTest : WindowTests
{
    /// <summary>
    /// Used only on the calling-program path; Dispose closes the windows before this port.
    /// </summary>
    private readonly SerialCommunication com = new SerialCommunication();

    public override void Dispose()
    {
        base.Dispose();
        com.closeSerial();
    }

    /// <summary>
    /// The unit is reset first, then the program is started with the type argument, connected, and
    /// Check is pressed.
    /// </summary>
    private static DeviceUpdater Checked(string type, string kind, string model, string version)
    {
        Unit(kind, model, version);
        var window = Start(type);
        Connect(window);
        Click(window, "button1");
        return window;
    }

    [Theory]
    [InlineData("SmartChargerUpdater", "SmartCharger", "SC100")]
    [InlineData("EcuUpdater", "Ecu", "ECU200")]
    [InlineData("DynoUpdater", "Dyno", "DYNO300")]
    [InlineData("DynoUpdater", "DynoLease", "DYNO300")]
    [InlineData("EvDynoUpdater", "EvDyno", "EVD400")]
    public void CheckFindsTheUpdate(string type, string kind, string model)
    {
        var window = Checked(type, kind, model, "1.0.0");
        Assert.StartsWith($"Model   : {model}", Text(window, "label6"));
        Assert.Equal($"UUID    : {Uuid}", Text(window, "label2"));
        // The firmware files are expected to name version 2.0.0 on their first line, so a unit at
        // 1.0.0 is offered the update.
        Assert.StartsWith("Update Available to Version 2.0.0\r\n", Text(window, "label1"));
        Assert.True(Enabled(window, "button2"));
    }

    [Fact]
    public void CheckOffersNoUpdateForTheInstalledVersion()
    {
        var window = Checked("DynoUpdater", "Dyno", "DYNO300", "2.0.0");
        Assert.StartsWith("No Update Available\r\n", Text(window, "label1"));
        Assert.False(Enabled(window, "button2"));
    }

    [Fact]
    public void CheckSaysWhenTheServerIsDown()
    {
        Environment.SetEnvironmentVariable("UPDATER_SERVER_HOST", "127.0.0.2");
        try
        {
            Assert.Equal("Connection to Server Timeout", Text(Checked("EcuUpdater", "Ecu", "ECU200", "1.0.0"), "label1"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("UPDATER_SERVER_HOST", "127.0.0.1");
        }
    }

    [Fact]
    public void CheckSaysWhenThePingHostIsUnreachable()
    {
        const string echoOff = "/proc/sys/net/ipv4/icmp_echo_ignore_all";
        File.WriteAllText(echoOff, "1");
        try
        {
            Assert.Equal("No Internet Connection", Text(Checked("EcuUpdater", "Ecu", "ECU200", "1.0.0"), "label1"));
        }
        finally
        {
            File.WriteAllText(echoOff, "0");
        }
    }

    [Fact]
    public void UpdateUploadsTheServersImage()
    {
        var window = Checked("EvDynoUpdater", "EvDyno", "EVD400", "1.0.0");
        Click(window, "button2");
        // The progress bar reaches 100 before the success message box appears.
        WaitFor(() => Get<ProgressBar>(window, "progressBar1").Value == 100);
        Assert.Equal("download successful", AnswerMessageBox());
        WaitFor(() => Application.OpenForms.Count == 0);
        Assert.True(window.UpdateSuccess);
        Assert.Equal(File.ReadAllBytes(Path.Combine(Firmware, "EVD400")), Device.LastImage);
        Assert.Equal("2.0.0", Device.Version);
    }

    // a server that sends the image's length, then only part of it (or nothing), and closes
    [Theory]
    [InlineData("1000", 10)]
    [InlineData("", 0)]
    public void UpdateFlashesNothingWhenTheServerClosesEarly(string length, int sent)
    {
        var window = Checked("EvDynoUpdater", "EvDyno", "EVD400", "1.0.0");
        var server = new TcpListener(IPAddress.Parse("127.0.0.3"), 33501);
        server.Start();
        new Thread(() =>
        {
            using (var client = server.AcceptTcpClient())
            {
                new StreamReader(client.GetStream()).ReadLine();
                var reply = new byte[128 + sent];
                Encoding.ASCII.GetBytes(length).CopyTo(reply, 0);
                client.GetStream().Write(reply, 0, length == "" ? 0 : reply.Length);
            }
        }) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("UPDATER_SERVER_HOST", "127.0.0.3");
        try
        {
            Click(window, "button2");
            Assert.Equal("Update Error", Text(window, "label1"));
            // LastImage stays null when no upload reached the unit.
            Assert.Null(Device.LastImage);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UPDATER_SERVER_HOST", "127.0.0.1");
            server.Stop();
        }
    }

    private DeviceUpdater CallingProgramUpdates()
    {
        Unit("SmartCharger", "SC100", "1.0.0");
        com.connect(Port, DeviceUpdater.DeviceBaudRate);
        DeviceUpdater updater = null;
        var window = Run(() => (updater = new DeviceUpdater(com, DeviceUpdater.UpdaterType.SmartChargerUpdater)).ShowDialog());
        Click(window, "button1");
        return window;
    }

    [Fact]
    public void CallingProgramConfirmsTheUpdate()
    {
        var window = CallingProgramUpdates();
        Click(window, "button2");
        Assert.Equal("download successful", AnswerMessageBox());
        WaitFor(() => Application.OpenForms.Count == 0);
        Assert.True(window.CheckUpdateSuccess(5, true));
        Assert.True(Device.FactoryReset);
    }

    [Fact]
    public void CallingProgramSeesABadImage()
    {
        var firmware = Path.Combine(Firmware, "SC100");
        var good = File.ReadAllBytes(firmware);
        var window = CallingProgramUpdates();
        File.WriteAllText(firmware, "not an image");
        try
        {
            Click(window, "button2");
            Assert.Equal("download successful", AnswerMessageBox());
            WaitFor(() => Application.OpenForms.Count == 0);
            Assert.False(window.CheckUpdateSuccess(1, true));
            Assert.Equal("1.0.0", Device.Version);
            Assert.False(Device.FactoryReset);
        }
        finally
        {
            // Restores the real image for the later tests.
            File.WriteAllBytes(firmware, good);
        }
    }

    [Fact]
    public void EncryptionRoundTrips()
    {
        var secret = DeviceUpdater.Encryption.EncryptText($"{Uuid}:SC100 FW 1.0.0", "key");
        Assert.Equal($"{Uuid}:SC100 FW 1.0.0", DeviceUpdater.Encryption.DecryptText(secret, "key"));
        // Text that was never encrypted decrypts to an empty string rather than throwing.
        Assert.Equal("", DeviceUpdater.Encryption.DecryptText("not encrypted", "key"));
    }
}
}

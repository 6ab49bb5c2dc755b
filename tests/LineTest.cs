using System;
using System.IO;
using System.Linq;
using ApplicationUpdater;
using Xunit;

namespace DeviceUpdaterTests
{
// SerialCommunication and Ymodem on the updater's open port, against the device stand-in
public class LineTest : WindowTests
{
    private readonly SerialCommunication com = new SerialCommunication();
    /// <summary>
    /// 3000 bytes give two full blocks and one padded block, with progress values of 34, 68 and
    /// 100.
    /// </summary>
    private readonly byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
    /// <summary>
    /// Both fields are filled in by the Ymodem events, whose sender carries the value.
    /// </summary>
    private int progress;
    private bool? result;

    public LineTest()
    {
        Unit("SmartCharger", "SC100", "1.0.0");
        com.connect(Port, DeviceUpdater.DeviceBaudRate);
    }

    public override void Dispose()
    {
        com.closeSerial();
    }

    private Ymodem.Ymodem Ymodem()
    {
        var ymodem = new Ymodem.Ymodem
        {
            PortName = Port, BaudRate = DeviceUpdater.BootloaderBaudRate, DeviceBaudRate = DeviceUpdater.DeviceBaudRate,
            FileName = "update", streamdata = true, Memory = new MemoryStream(image), SerialPort = com.SerialClientHandler,
        };
        ymodem.NowDownloadProgressEvent += (sender, e) => progress = (int)sender;
        ymodem.DownloadResultEvent += (sender, e) => result = (bool)sender;
        return ymodem;
    }

    [Fact]
    public void CommandGetsItsReplyOrTimesOut()
    {
        Assert.Equal("9602;SC100;FW 1.0.0", com.ReadCommandTimeout("1602", 1000, 0, "9602"));
        Assert.True(com.WriteCommandTimeout("260c", 1000, 0, "1A00"));
        Assert.Throws<TimeoutException>(() => com.ReadCommandTimeout("1616", 500, 0, "9616"));
        // Two attempts of 300 ms each both time out, and the second attempt's exception is
        // rethrown.
        Assert.Throws<TimeoutException>(() => com.WriteCommandTimeout("1616", 300, 0, "9616", 2));
    }

    [Fact]
    public void YmodemSendsTheImageByteForByte()
    {
        var ymodem = Ymodem();
        // true goes through the application's switch command before the menu.
        Assert.True(ymodem.EnterUploadMenu(true));
        ymodem.YmodemUploadFile();
        Assert.Equal(image, Device.LastImage);
        Assert.Equal(100, progress);
        Assert.True(result);
    }

    [Fact]
    public void UploadMenuFailsWhenNothingAsksForTheFile()
    {
        // A silent unit never sends 'C', so all three waits miss.
        Device.Silent = true;
        var ymodem = Ymodem();
        Assert.False(ymodem.EnterUploadMenu());
        Assert.NotEmpty(ymodem.ErrorText);
    }

    [Fact]
    public void UploadFailsWhenTheReceiverStopsAnswering()
    {
        var ymodem = Ymodem();
        // The first progress event, at 1024*100/3000 = 34, silences the unit. Block 2 then fails
        // after ten unanswered tries, so progress stays at 34 and the result is false.
        ymodem.NowDownloadProgressEvent += (sender, e) => Device.Silent = true;
        Assert.True(ymodem.EnterUploadMenu());
        ymodem.YmodemUploadFile();
        Assert.Equal(34, progress);
        Assert.False(result);
    }
}
}

using System.IO;
using System.Linq;
using System.Windows.Forms;
using ApplicationUpdater;
using Xunit;

namespace DeviceUpdaterTests
{
// Update from File and Save Request, from the program's start
public class FileTest : WindowTests
{
    private readonly string file = Path.Combine(Path.GetTempPath(), "firmware.updt");
    private readonly byte[] image = new byte[] { (byte)'F', (byte)'W', (byte)' ', (byte)'3', (byte)'\n' }.Concat(Enumerable.Range(0, 256).Select(i => (byte)i)).ToArray();

    private DeviceUpdater Connected()
    {
        // Written again before each test, because the success test expects the program to delete
        // it.
        File.WriteAllBytes(file, image);
        var window = Start("SmartChargerUpdater");
        Connect(window);
        return window;
    }

    [Fact]
    public void UpdateFromFileUploadsAndDeletesTheFile()
    {
        Unit("SmartCharger", "SC100", "1.0.0");
        var window = Connected();
        Click(window, "button4");
        AnswerFileDialog(file);
        Assert.Equal("download successful", AnswerMessageBox());
        // The window closes itself after a successful update.
        WaitFor(() => Application.OpenForms.Count == 0);
        Assert.Equal(image, Device.LastImage);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void UpdateFromFileKeepsTheFileWhenTheUnitNeverAsks()
    {
        Unit("SmartCharger", "SC100", "1.0.0");
        Device.Silent = true;
        var window = Connected();
        Click(window, "button4");
        AnswerFileDialog(file);
        Assert.Equal("The bootloader did not ask for the file", AnswerMessageBox());
        Assert.True(File.Exists(file));
    }

    [Fact]
    public void SaveRequestSavesTheEncryptedRequestOnceChecked()
    {
        Unit("Ecu", "ECU200", "1.0.0");
        var request = Path.Combine(Path.GetTempPath(), "request.txt");
        File.Delete(request);
        var window = Start("EcuUpdater");
        Connect(window);
        Click(window, "button5");
        // Before the check, button5 opens no dialog.
        Assert.False(Application.OpenForms.Cast<Form>().Any(form => form != window));
        Click(window, "button1");
        Click(window, "button5");
        AnswerFileDialog(request);
        Assert.Equal("OK", AnswerMessageBox());
        // Substring(10) drops the 10-character "Model   : " prefix.
        var model = Text(window, "label6").Substring(10);
        Assert.Equal($"{Uuid}:{model}", DeviceUpdater.Encryption.DecryptText(File.ReadAllText(request), "ENCRYPTION_KEY_PLACEHOLDER"));
    }
}
}

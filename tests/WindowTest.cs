/*
 * Drives the updater window through inherited helpers: one test checks the title, that the port
 * list holds Port, and that button1 stays disabled until connecting shows the port in label5. The
 * other selects a path that will not open as a port and expects label5 to give the reason.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DeviceUpdaterTests
{
public class WindowTest : WindowTests
{
    [Fact]
    public void ProgramShowsTheWindowAndConnects()
    {
        var window = Start();
        Assert.StartsWith("Device Updater v.", (string)window.Invoke(new System.Func<string>(() => window.Text)));
        Assert.Contains(Port, ((System.Collections.IList)Get<ComboBox>(window, "comboBox1").DataSource).Cast<string>());
        Assert.False(Enabled(window, "button1"));
        Connect(window);
        WaitFor(() => Text(window, "label5").Contains(Port));
        Assert.True(Enabled(window, "button1"));
    }

    [Fact]
    public void PortThatWillNotOpenSaysWhy()
    {
        const string missing = "/dev/ttyUSB9";
        File.WriteAllText(missing, "");
        try
        {
            var window = Start();
            // The selection goes through Invoke because the combo box belongs to the window's UI
            // thread.
            window.Invoke(new System.Action(() => Get<ComboBox>(window, "comboBox1").SelectedItem = missing));
            Click(window, "button3");
            Assert.StartsWith(missing + ": ", Text(window, "label5"));
            Assert.False(Enabled(window, "button1"));
        }
        finally
        {
            File.Delete(missing);
        }
    }
}
}

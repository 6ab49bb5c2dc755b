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
        Assert.Contains(Port, Text(window, "label5"));
        Assert.True(Enabled(window, "button1"));
    }
}
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ApplicationUpdater;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceUpdaterTests
{
// The stand-ins that all tests share (the line /dev/ttyUSB0 <-> /tmp/ttyDevice comes from stubs/start.sh),
// and the program's window, driven from the test's thread as a user would.
public abstract class WindowTests : IDisposable
{
    public const string Port = "/dev/ttyUSB0", Uuid = "3f2a9c0e-1b7d-4e55-a0c4-7d2e91b6f803";
    public static readonly string Firmware = Path.Combine(Path.GetTempPath(), "updater-firmware");
    public static readonly DeviceStandIn Device;

    static WindowTests()
    {
        Environment.SetEnvironmentVariable("UPDATER_PING_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("UPDATER_SERVER_HOST", "127.0.0.1");
        Directory.CreateDirectory(Firmware);
        // Overwriting resets any firmware file that a test has changed.
        foreach (var file in Directory.GetFiles("../../../../stubs/firmware"))
        {
            File.Copy(file, Path.Combine(Firmware, Path.GetFileName(file)), true);
        }
        // Not stored: its background listener thread keeps it serving for the whole test run.
        new UpdateServerStandIn(Firmware);
        Device = new DeviceStandIn("/tmp/ttyDevice", "SmartCharger", "SC100", "1.0.0", "SN0001", "DC2412", Uuid);
    }

    // the unit on the line, just switched on
    protected static void Unit(string kind, string model, string version)
    {
        Device.Kind = kind;
        Device.Model = model;
        Device.Version = version;
        // Clears state left by an earlier test; the serial number, date code and UUID stay as the
        // constructor set them.
        Device.Bootloader = Device.Silent = Device.FactoryReset = false;
        Device.LastImage = null;
    }

    // runs a window on its own UI thread, as Program.Main or a calling program does, and returns it once loaded
    protected static DeviceUpdater Run(ThreadStart program)
    {
        // A background thread does not keep the test process alive if a window stays open, and
        // Windows Forms dialogs need an STA thread.
        var ui = new Thread(program) { IsBackground = true };
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        // A window counts as loaded once its comboBox1 has a DataSource; this waits up to 60
        // seconds.
        var window = WaitFor(() => Application.OpenForms.OfType<DeviceUpdater>().FirstOrDefault(form => Get<ComboBox>(form, "comboBox1").DataSource != null), 60);
        // The empty Invoke returns only after the UI thread has processed messages.
        window.Invoke(new Action(() => { }));
        return window;
    }

    protected static DeviceUpdater Start(params string[] args)
    {
        // Calls the program's entry point with these arguments, so the type is parsed exactly as
        // on the command line.
        return Run(() => typeof(DeviceUpdater).Assembly.EntryPoint.Invoke(null, new object[] { args }));
    }

    protected static T Get<T>(DeviceUpdater window, string name)
    {
        // A field that doesn't exist makes GetField return null, and GetValue then throws
        // NullReferenceException.
        return (T)typeof(DeviceUpdater).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }

    protected static string Text(DeviceUpdater window, string name)
    {
        return (string)window.Invoke(new Func<string>(() => Get<Control>(window, name).Text));
    }

    protected static bool Enabled(DeviceUpdater window, string name)
    {
        return (bool)window.Invoke(new Func<bool>(() => Get<Control>(window, name).Enabled));
    }

    // clicks and returns once the click is handled or waits on a dialog
    protected static void Click(DeviceUpdater window, string name)
    {
        var handled = false;
        // BeginInvoke is used because a click that opens a modal dialog does not return until the
        // dialog closes; the wait ends when the click is finished or when another visible form
        // appears.
        window.BeginInvoke(new Action(() => { Get<Button>(window, name).PerformClick(); handled = true; }));
        WaitFor(() => handled || Application.OpenForms.OfType<Form>().Any(form => !(form is DeviceUpdater) && form.Visible), 60);
    }

    protected static void Connect(DeviceUpdater window)
    {
        // The test line's port is selected before button3 is pressed.
        window.Invoke(new Action(() => Get<ComboBox>(window, "comboBox1").SelectedItem = Port));
        Click(window, "button3");
    }

    // the text of the message box that the window shows next, which it then closes
    protected static string AnswerMessageBox()
    {
        var box = WaitFor(() => Application.OpenForms.OfType<Form>().FirstOrDefault(form => !(form is DeviceUpdater) && form.Visible), 30);
        // Reads the message box form's private msgbox_text field.
        var text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        box.Invoke(new Action(box.Close));
        return text;
    }

    // answers the file dialog that the window shows next with this file
    protected static void AnswerFileDialog(string file)
    {
        // Waits for a visible form whose type is named DialogForm. Its owner field holds the
        // FileDialog, whose private name box and open or save button are then used as a user would
        // use them.
        var form = WaitFor(() => Application.OpenForms.OfType<Form>().FirstOrDefault(dialog => dialog.GetType().Name == "DialogForm" && dialog.Visible));
        var owner = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        Func<string, Control> control = name => (Control)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        form.Invoke(new Action(() =>
        {
            control("fileNameComboBox").Text = file;
            ((Button)control("openSaveButton")).PerformClick();
        }));
    }

    protected static T WaitFor<T>(Func<T> found, int seconds = 10)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
        {
            var result = found();
            // Any non-null value other than false counts as found, so a bool condition and a form
            // lookup both work with this one method.
            if (result != null && !result.Equals(false))
            {
                return result;
            }
        }
        throw new TimeoutException("The window never got there");
    }

    public virtual void Dispose()
    {
        // Closes forms in reverse order so that later dialogs close before their owners, each on
        // its own thread, then waits until none are left.
        foreach (var form in Application.OpenForms.OfType<Form>().Reverse().ToList())
        {
            form.Invoke(new Action(form.Close));
        }
        WaitFor(() => Application.OpenForms.Count == 0);
    }
}
}

/*
 * Runs the updater window as the application, taking its updater type from the first argument,
 * parsed as an enum name.
 */
using System;
using System.Windows.Forms;

namespace ApplicationUpdater
{
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var updater = new DeviceUpdater();
        if (args.Length > 0)
        {
            updater.updaterType = (DeviceUpdater.UpdaterType)Enum.Parse(typeof(DeviceUpdater.UpdaterType), args[0]);
        }
        Application.Run(updater);
    }
}
}

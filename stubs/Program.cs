// Starts one stand-in in its own process (see start.sh):
//   Stubs.exe device <far end of the line> <kind> <model> <version> <serial number> <date code> <uuid>
//   Stubs.exe server <firmware folder>
using System.Threading;

namespace Stubs
{
static class Program
{
    static void Main(string[] args)
    {
        if (args[0] == "server")
        {
            new UpdateServerStandIn(args[1]);
        }
        else
        {
            new DeviceStandIn(args[1], args[2], args[3], args[4], args[5], args[6], args[7]);
        }
        Thread.Sleep(Timeout.Infinite);
    }
}
}

// Stand-in for the maker's update server, which can't be had here: it serves the firmware files of a folder
// (one per model, first line "FW <version>") on 127.0.0.1 port 33501 as ../shared/update-server-contract.md says.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ApplicationUpdater;

namespace Stubs
{
public class UpdateServerStandIn
{
    private const string Key = "ENCRYPTION_KEY_PLACEHOLDER";
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 33501);
    private readonly string folder;

    public UpdateServerStandIn(string folder)
    {
        this.folder = folder;
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (true)
        {
            using (var client = listener.AcceptTcpClient())
            {
                try
                {
                    var stream = client.GetStream();
                    var reply = Reply(new StreamReader(stream, Encoding.ASCII).ReadLine());
                    stream.Write(reply, 0, reply.Length);
                }
                catch (Exception) { }
            }
        }
    }

    private byte[] Reply(string request)
    {
        if (request.StartsWith("UpdateRequest"))
        {
            var text = DeviceUpdater.Encryption.DecryptText(request.Substring(request.IndexOf(':') + 1), Key);
            var model = text.Substring(text.IndexOf(':') + 1).Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0];
            var file = File.ReadAllBytes(FirmwarePath(model));
            var reply = new byte[128 + file.Length];
            Encoding.ASCII.GetBytes(file.Length.ToString()).CopyTo(reply, 0);
            file.CopyTo(reply, 128);
            return reply;
        }
        var fields = request.Split(';');
        var version = fields.First(field => field.StartsWith("FW ")).Substring(3);
        string answer = "Unknown Model";
        if (File.Exists(FirmwarePath(fields[1])))
        {
            var newest = File.ReadLines(FirmwarePath(fields[1])).First().Substring(3);
            answer = newest == version ? "No Update Available" : $"Update Available to Version {newest}";
        }
        return Encoding.ASCII.GetBytes(answer + "\r\n");
    }

    private string FirmwarePath(string model)
    {
        return Path.Combine(folder, Path.GetFileName(model));
    }
}
}

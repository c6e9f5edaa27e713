// Stand-in for the Winter-s terminal program, which cannot be had. Started as
// "Winter-s.exe /HOST=<address>:<port> /TCPDIRECT", it connects to that address and port and copies
// console input to the socket and the socket to the console until either side closes.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Zalmerio.FctTool.Terminal
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = Array.Find(args, a => a.StartsWith("/HOST=", StringComparison.OrdinalIgnoreCase));
            if (host == null)
            {
                Console.WriteLine("Usage: Winter-s /HOST=<address>:<port> /TCPDIRECT");
                return 1;
            }
            host = host.Substring("/HOST=".Length);

            using (TcpClient client = new TcpClient())
            {
                try
                {
                    int colon = host.LastIndexOf(':');
                    client.Connect(host.Substring(0, colon), int.Parse(host.Substring(colon + 1)));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cannot connect to " + host + ": " + ex.Message);
                    return 1;
                }

                NetworkStream stream = client.GetStream();
                Stream output = Console.OpenStandardOutput();
                Stream input = Console.OpenStandardInput();
                Task.WaitAny(Task.Run(() => stream.CopyTo(output)), Task.Run(() => input.CopyTo(stream)));
            }
            return 0;
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Garlelio;

namespace Example
{
    internal static class LinkExample
    {
        // Answers each request with its text in capitals; the result is the number of bytes read.
        private sealed class UpperServer : LinkProcI_Server
        {
            public override int TriggerCommand(int ID, int sizein, Stream vin, Stream vout)
            {
                string text = new StreamReader(vin, Encoding.UTF8).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(text.ToUpperInvariant());
                vout.Write(reply, 0, reply.Length);
                return sizein;
            }
        }

        // Opens a server channel, connects a client to it, sends the text and prints the reply.
        internal static int Run(string[] args)
        {
            string channel = "example-" + Process.GetCurrentProcess().Id;
            using (var lp = new LinkProcI())
            using (var server = new UpperServer())
            using (var client = new LinkProcI_Client())
            {
                lp.Init();
                Console.WriteLine("runtime version {0}, class version {1}", lp.Version(), lp.ClassVersion());
                Console.WriteLine("licence required: {0}", lp.LicenseRequired);
                lp.OpenServer(server, channel);
                lp.Connect(client, channel);
                var reply = new MemoryStream();
                int result = client.Link(new MemoryStream(Encoding.UTF8.GetBytes(string.Join(" ", args))), reply, 65536);
                Console.WriteLine("reply: {0} (result {1})", Encoding.UTF8.GetString(reply.ToArray()), result);
                return 0;
            }
        }
    }
}

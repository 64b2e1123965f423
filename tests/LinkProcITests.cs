/*
 * Exercises a request/reply link between a server and a client that share one LinkProcI runtime.
 * Each test that links calls Init on the runtime, opens an UpperServer on a fresh channel name,
 * connects a client to the same name and sends text through the Link helper. Link returns the
 * server's reply as a string and the link's return value through result. The order is always Init,
 * OpenServer, Connect, then Link. The other tests check start-up and licence answers, failures
 * reported by step, and release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garlelio;
using Xunit;

public class LinkProcITests
{
    /// <summary>
    /// Server stub that upper-cases the request and returns ten times the request size, so a test
    /// can tell the reply body from the return value: "hello link" is 10 bytes, giving 100.
    /// </summary>
    private sealed class UpperServer : LinkProcI_Server
    {
        /// <summary>
        /// Records the ID of every TriggerCommand call; the first link on a connection arrives with
        /// ID 1.
        /// </summary>
        internal List<int> ids = new List<int>();

        public override int TriggerCommand(int ID, int sizein, Stream vin, Stream vout)
        {
            ids.Add(ID);
            // An empty request throws here, which the client sees as a failure on its Receive
            // step.
            if (sizein == 0)
            {
                throw new InvalidOperationException("empty request");
            }
            byte[] reply = Encoding.ASCII.GetBytes(new StreamReader(vin).ReadToEnd().ToUpperInvariant());
            vout.Write(reply, 0, reply.Length);
            return sizein * 10;
        }
    }

    private sealed class WatchedClient : LinkProcI_Client
    {
        internal List<string> steps = new List<string>();

        public override void Progress(LinkProcI_ModeProgress mode, int permile)
        {
            steps.Add(mode + " " + permile);
        }
    }

    /// <summary>
    /// A unique name per test, so tests running in parallel never reach each other's server.
    /// </summary>
    private static string Channel()
    {
        return "test-" + Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Sends text as ASCII bytes and returns whatever the server wrote back, with the link's return
    /// value in result.
    /// </summary>
    private static string Link(LinkProcI_Client client, string text, int max, out int result)
    {
        var reply = new MemoryStream();
        result = client.Link(new MemoryStream(Encoding.ASCII.GetBytes(text)), reply, max);
        return Encoding.ASCII.GetString(reply.ToArray());
    }

    [Fact]
    public void InitStartsTheRuntimeOnceAndTheLicenceRefuses()
    {
        // Disposing twice an instance that never called Init must not throw.
        var never = new LinkProcI(); // never started
        never.Dispose();
        never.Dispose();
        using (var lp = new LinkProcI())
        {
            Assert.True(lp.Init());
            Assert.True(lp.Inited);
            Assert.True(lp.Version() > 0);
            Assert.Equal(516u, lp.ClassVersion());
            Assert.True(lp.LicenseRequired);
            Assert.False(lp.ShowLicense());
            Assert.False(lp.UnLoadLicense(true));
            // A second Init throws while Exception is true; with it false, Init simply returns
            // true.
            Assert.Equal("API already initialized", Assert.Throws<LinkProcI_Exception>(() => lp.Init()).Message);
            lp.Exception = false;
            Assert.True(lp.Init());
            Assert.True(lp.Done());
        }
    }

    [Fact]
    public void ServerAnswersTheClientsLinkWithProgress()
    {
        string channel = Channel();
        using (var lp = new LinkProcI())
        using (var server = new UpperServer())
        using (var client = new WatchedClient())
        {
            lp.Init();
            Assert.True(lp.OpenServer(server, channel));
            Assert.True(lp.Connect(client, channel));
            int result;
            Assert.Equal("HELLO LINK", Link(client, "hello link", 100, out result));
            Assert.Equal(100, result);
            // Progress is reported in per mille: one full step for sending and one for receiving.
            Assert.Equal(new[] { "Send 1000", "Receive 1000" }, client.steps);
            Assert.Equal(new[] { 1 }, server.ids);
        }
    }

    [Fact]
    public void ReplyIsCutAtMaxAndFailuresReportTheirStep()
    {
        string channel = Channel();
        using (var lp = new LinkProcI())
        using (var server = new UpperServer())
        using (var client = new LinkProcI_Client())
        {
            lp.Init();
            lp.OpenServer(server, channel);
            lp.Connect(client, channel);
            int result;
            // Max 3 cuts the six-byte reply "ABCDEF" to three bytes, while result still carries 6
            // * 10 = 60 from the server.
            Assert.Equal("ABC", Link(client, "abcdef", 3, out result));
            Assert.Equal(60, result);

            // The server fails on an empty request: the client sees its connection end.
            Assert.Throws<LinkProcI_Exception>(() => Link(client, "", 10, out result));
            Assert.Equal(LinkProcI_ErrorChild.Receive, client.LastErrorChild);

            // No server behind the channel any more.
            server.Done();
            var e = Assert.Throws<LinkProcI_Exception>(() => Link(client, "abc", 10, out result));
            Assert.Contains("Channel", e.Message);
            Assert.NotEqual(0, client.GetWindowsError);
            Assert.Equal(LinkProcI_ErrorChild.Channel, client.LastErrorChild);
        }
    }

    [Fact]
    public void ConnectingToAMissingChannelFails()
    {
        using (var lp = new LinkProcI())
        using (var client = new LinkProcI_Client())
        {
            lp.Init();
            // With Exception on, the failed Connect throws; with it off, Connect returns false and
            // the error is stored on lp, while the client stays uninitialised.
            Assert.Throws<LinkProcI_Exception>(() => lp.Connect(client, Channel()));
            lp.Exception = false;
            Assert.False(lp.Connect(client, Channel()));
            Assert.Equal(2, lp.GetWindowsError);
            Assert.Equal(LinkProcI_ErrorChild.Channel, lp.LastErrorChild);
            Assert.False(client.AlreadyInited);
        }
    }

    [Fact]
    public void DisposeClosesTheClientsChannelOnce()
    {
        string channel = Channel();
        using (var lp = new LinkProcI())
        using (var server = new UpperServer())
        {
            lp.Init();
            lp.Exception = false;
            lp.OpenServer(server, channel);
            var client = new LinkProcI_Client();
            Assert.False(client.AlreadyInited);
            lp.Connect(client, channel);
            Assert.True(client.AlreadyInited);
            // Dispose followed by Done must not fail. Afterwards Link gives an empty reply and -1
            // without throwing, and the client holds Windows error 6.
            client.Dispose();
            client.Done();
            int result;
            Assert.Equal("", Link(client, "abc", 10, out result));
            Assert.Equal(-1, result);
            Assert.Equal(6, client.GetWindowsError);
        }
    }
}

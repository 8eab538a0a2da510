// Stand-in for the font web service that the client reaches through Proxy and HttpUtils (004).
// The real service can't be had here, so this small HttpListener program answers the paths Proxy
// posts to, in the JsonRoot envelope {errcode, message, tag, founder_data}, from in-memory state
// and the font catalogue in catalogue.json beside it, and serves the files the client downloads
// (the fonts.sqlite library zip, each font's zip with a minimal TrueType file, preview images,
// recommendation and per-user files).
// Sign-in is plain: the verification code is printed instead of sent, and /pages/qq_login signs the
// stand-in's QQ user in; orders always stay unpaid and member trials are refused; only a test's own
// call (Server.MakeEnterpriseUser) makes an enterprise user.
// Run: mono FontService.exe PORT (Windows: FontService.exe PORT); tests start Server in-process.
using System;
using System.Threading;

namespace EvriVio.Stubs.FontService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            Server server = new Server(port);
            server.Start();
            Console.WriteLine("Font service stand-in listening on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

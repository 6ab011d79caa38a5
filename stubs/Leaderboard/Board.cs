// A plain stand-in for the game's online score board server (not its code): a small HTTP server
// on 127.0.0.1 that answers GET /add/{name}/{score}, keeps each name's best score and prints
// each entry it gets. Nothing else of the real board is served.
// Start: dotnet run --project stubs/Leaderboard -- [port]   (port 5080 where none is given)
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace Leaderboard
{
    public class Board
    {
        public readonly Dictionary<string, int> Best = new Dictionary<string, int>();
        readonly HttpListener Listener = new HttpListener();

        public Board(int port) { Listener.Prefixes.Add("http://127.0.0.1:" + port + "/"); }

        public void Start()
        {
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => Listener.Close();

        void Serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = Listener.GetContext(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            string[] parts = context.Request.RawUrl.Trim('/').Split('/');
            string reply = "Not found";
            context.Response.StatusCode = 404;
            if (parts.Length == 3 && parts[0] == "add" && int.TryParse(parts[2], out int score))
            {
                string name = Uri.UnescapeDataString(parts[1]);
                lock (Best)
                {
                    if (!Best.TryGetValue(name, out int old) || score > old) Best[name] = score;
                }
                Console.WriteLine("Entry: " + name + " " + score);
                context.Response.StatusCode = 200;
                reply = "OK";
            }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            new Board(port).Start();
            Console.WriteLine("Score board stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

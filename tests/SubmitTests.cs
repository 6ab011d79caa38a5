/*
 * Starts a local Leaderboard.Board on a free loopback port and points the game at it through the
 * base constructor. It checks that SubmitScore sends the rounded best height under the nickname
 * and saves the nickname to PlayerPrefs, while a blank nickname sends nothing and turns the
 * placeholder red.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EngineHost;
using UnityEngine;
using Xunit;

public class SubmitTests : GameTest
{
    static readonly int Port = FreePort();

    /// <summary>
    /// A listener bound to port 0 gets a free port from the OS; the port is read back and released
    /// for the board to reuse.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public SubmitTests() : base("http://127.0.0.1:" + Port + "/") { }

    [Fact]
    public void SubmitSendsTheRoundedBestAndSavesTheNicknameButRefusesABlankOne()
    {
        var board = new Leaderboard.Board(Port);
        board.Start();
        try
        {
            var game = Launch();
            game.Monicker.text = "Alice";
            game.BestHeight = 123.6f;
            game.SubmitScore();
            var clock = Stopwatch.StartNew();
            // Polls frame by frame for up to 5 seconds until the board records an entry; 123.6
            // arrives rounded to 124.
            while (Count(board) == 0 && clock.ElapsedMilliseconds < 5000) { Host.Frame(); Thread.Sleep(5); }
            lock (board.Best) Assert.Equal(124, board.Best["Alice"]);
            Assert.Equal("Alice", PlayerPrefs.GetString("Monicker"));

            game.Monicker.text = "   ";
            game.SubmitScore();
            // After a whitespace-only name and 40 frames, the board still holds one entry, the
            // placeholder is red and the saved nickname is unchanged.
            for (int i = 0; i < 40; i++) { Host.Frame(); Thread.Sleep(5); }
            Assert.Equal(1, Count(board));
            Assert.Equal(Color.red, game.Monicker.placeholder.color);
            Assert.Equal("Alice", PlayerPrefs.GetString("Monicker"));
        }
        finally { board.Stop(); }
    }

    /// <summary>
    /// Reads the count under the same lock this test takes on board.Best.
    /// </summary>
    static int Count(Leaderboard.Board board) { lock (board.Best) return board.Best.Count; }
}

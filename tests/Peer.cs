using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

// A peer started with the start, as a player runs it: typed clicks in, the printed screen out.
sealed class Peer : IDisposable
{
    readonly Process process;

    public Peer(int port)
    {
        process = Process.Start(new ProcessStartInfo("dotnet", $"{typeof(Program).Assembly.Location} {port}")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        });
        process.BeginErrorReadLine();
    }

    public void Click(string path) => process.StandardInput.WriteLine("click " + path);

    public List<string> Screen()
    {
        process.StandardInput.WriteLine("show");
        var lines = new List<string>();
        for (string line; (line = process.StandardOutput.ReadLine()) != "";) lines.Add(line ?? throw new Exception("the peer stopped"));
        return lines;
    }

    // Reads the screen until it passes the check.
    public List<string> WaitFor(Func<List<string>, bool> check)
    {
        for (var deadline = DateTime.Now.AddSeconds(20); ; Thread.Sleep(20))
        {
            var screen = Screen();
            if (check(screen)) return screen;
            Assert.True(DateTime.Now < deadline, "the screen never came:\n" + string.Join("\n", screen));
        }
    }

    // The rest of the object's line on the screen, or null where it is not shown.
    public static string Of(List<string> screen, string path) =>
        screen.Where(l => l == path || l.StartsWith(path + " ")).Select(l => l.Substring(path.Length)).FirstOrDefault();

    public void Dispose() => process.Kill();
}

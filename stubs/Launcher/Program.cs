// The launcher: starts the app on the stand-in host and reads the user's commands, one a line,
// from standard input.
using System;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            var host = new Android.App.Host(typeof(SequencerAndroid.ActivitySplash).Assembly);
            host.Run(Console.In, Console.Out);
            Environment.Exit(0);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PhoneHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts an app in the phone host with the user's answers on standard input, and keeps what the
    /// stand-ins print.
    /// </summary>
    internal static class Device
    {
        private static StringWriter mOutput;

        internal static string Output
        {
            get { return mOutput.ToString(); }
        }

        internal static Phone Start(string appPath, string answers = "")
        {
            mOutput = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(mOutput));
            Console.SetIn(new StringReader(answers));
            return Phone.Start(appPath);
        }

        internal static void Answer(string answers)
        {
            Console.SetIn(new StringReader(answers));
        }

        internal static void Until(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out waiting for " + what + "\n" + Output);
                Thread.Sleep(50);
            }
        }
    }
}

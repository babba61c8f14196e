using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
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
            get { return mOutput == null ? string.Empty : mOutput.ToString(); }
        }

        internal static int Count(string text)
        {
            string output = Output;
            int count = 0;
            for (int i = output.IndexOf(text, StringComparison.Ordinal); i >= 0; i = output.IndexOf(text, i + 1, StringComparison.Ordinal))
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Starts the app; the page of the app started before leaves its tree, as if that app had ended.
        /// </summary>
        internal static Phone Start(string appPath, string answers = "")
        {
            if (Application.Current != null && Application.Current.RootVisual is ContentControl)
            {
                Dispatcher.UI.Invoke(() => ((FrameworkElement)((ContentControl)Application.Current.RootVisual).Content).SetLoaded(false));
            }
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

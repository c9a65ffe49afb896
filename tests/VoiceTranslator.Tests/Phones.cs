using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using PhoneHost;
using VoiceTranslator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoiceTranslator.Tests
{
    /// <summary>
    /// What the tests share: the stand-in servers, run once behind the proxy setting, an emptied
    /// store, the app booted through the start's gestures, and waiting on the UI thread.
    /// </summary>
    internal static class Phones
    {
        private static IDisposable services;
        private static int port;

        internal static Gestures Boot(TextWriter output)
        {
            if (port == 0)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            }
            if (services == null)
                services = Services.Servers.Start(port);
            Gestures phone = new Gestures(output);
            phone.Boot();
            return phone;
        }

        /// <summary>
        /// Takes the servers off the network until the next Boot starts them again on the same port.
        /// </summary>
        internal static void StopServers()
        {
            services.Dispose();
            services = null;
        }

        /// <summary>
        /// Empties the app's isolated store and its settings, and forgets the history loaded.
        /// </summary>
        internal static void EmptyStore()
        {
            IsolatedStorageSettings.ApplicationSettings.Clear();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                Empty(store, "");
            AppSettings.history = null;
        }

        private static void Empty(IsolatedStorageFile store, string folder)
        {
            foreach (string file in store.GetFileNames(folder + "*"))
                store.DeleteFile(folder + file);
            foreach (string directory in store.GetDirectoryNames(folder + "*"))
            {
                Empty(store, folder + directory + "/");
                store.DeleteDirectory(folder + directory);
            }
        }

        internal static bool Until(Dispatcher dispatcher, Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            bool done = false;
            while (DateTime.Now < end)
            {
                dispatcher.Invoke(() => done = condition());
                if (done)
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Runs a Debian tool and fails the test if it fails.
        /// </summary>
        internal static void Run(string tool, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(tool, arguments) { RedirectStandardError = true }))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, tool + " " + arguments + ": " + errors);
            }
        }
    }
}

/*
 * Keeps the application to one running instance through a named mutex. The process that creates
 * the mutex owns it and starts a background loop serving a named pipe. Any later process writes
 * its command-line arguments as one JSON line to that pipe and reports that it is not first. The
 * first instance deserializes each line and passes the list to the running application's
 * SignalExternalCommandLineArgs; Cleanup closes the mutex handle.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Infrastructure
{
    public static class SingleInstance<TApplication>
            where TApplication : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Client and server both use this fixed name, so a second instance reaches the first only
        /// through it.
        /// </summary>
        private const string pipeName = "AF827A70-BE35-4184-89AE-FB214F7B03D5";
        private const string mutexName = "FDE6AFED-B428-408F-901A-1D26DD3B73DE";

        /// <summary>
        /// Held in a static field so the ownership taken at creation stays with this process until
        /// Cleanup closes the handle.
        /// </summary>
        private static System.Threading.Mutex? singleInstanceMutex;

        private static IList<string>? commandLineArgs;

        public static IList<string>? CommandLineArgs
        {
            get
            {
                return commandLineArgs;
            }
        }

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            commandLineArgs = GetCommandLineArgs();

            // Create mutex to check if this is the first instance of the application. 
            singleInstanceMutex = new Mutex(true, mutexName, out bool firstInstance);
            // firstInstance is true only when this call created the mutex; initiallyOwned true
            // then gives this thread ownership of it.
            if (firstInstance)
            {
                CreateRemoteService();
            }
            else
            {
                // A later instance hands over its arguments and returns false, so the caller can
                // tell it is not the first.
                SignalFirstInstance(commandLineArgs);
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static IList<string> GetCommandLineArgs()
        {
            // Environment.GetCommandLineArgs puts the program path first, so the list sent to the
            // first instance starts with it too.
            return Environment.GetCommandLineArgs();
        }

        /// <summary>
        /// Passes message from singleton to first instance.
        /// </summary>
        /// <param name="args">The message to send to the first instance.</param>
        private static void SignalFirstInstance(IList<string>? args)
        {
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(pipeName))
            {
                // Connect with no timeout blocks until the first instance's server is listening.
                pipeClient.Connect();
                StreamWriter sw = new StreamWriter(pipeClient);

                // One JSON array on one line, e.g. ["app.exe","file.txt"]; the server reads
                // exactly one line per connection.
                string serializedArgs = JsonConvert.SerializeObject(args);
                sw.WriteLine(serializedArgs);
                sw.Flush();
            }
        }

        /// <summary>
        /// Creates a remote service for communication.
        /// </summary>
        private static void CreateRemoteService()
        {
            // The loop has no exit, so this task lasts for the process lifetime; each pass serves
            // one client on a fresh pipe instance and closes it before the next.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName);
                    try
                    {
                        pipeServer.WaitForConnection();
                        StreamReader sr = new StreamReader(pipeServer);
                        // Peek returns -1 at end of stream, so a client that connects and sends
                        // nothing is skipped.
                        if (sr.Peek() > 0)
                        {
                            string? serializedArgs = sr.ReadLine();
                            if (serializedArgs != null)
                            {
                                IList<string>? cLineArgs = JsonConvert.DeserializeObject<IList<string>>(serializedArgs);
                                ((TApplication)Application.Current).SignalExternalCommandLineArgs(cLineArgs);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from reading, parsing or the application callback are logged, and
                        // the loop goes on to wait for the next connection.
                        ILogWrapper logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
                        logger.Error(ex);
                    }
                    finally
                    {
                        pipeServer.Close();
                    }
                }
            });
        }
    }
}

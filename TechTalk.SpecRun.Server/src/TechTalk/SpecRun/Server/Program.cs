/*
 * Console entry point where NConsoler maps the arguments to the Start or InitDatabase action.
 * Start hosts the server until the user confirms quitting, and InitDatabase resets the database.
 */
using System;
using System.Data.SqlClient;
using Microsoft.ApplicationServer.Http;
using TechTalk.SpecRun.Server.Model.Domain;
using TechTalk.SpecRun.Server.Model.ReadModel;
using TechTalk.SpecRun.Server.Commands;
using NConsoler;
using NLog;

namespace TechTalk.SpecRun.Server
{
    class Program
    {
        static void Main(string[] args)
        {
            Consolery.Run(typeof(Program), args);
        }

        [Action("Starts the SpecRun server")]
        public static void Start()
        {
            using (var serverHost = new ServerHost("http://localhost:6365"))
            {
                Console.WriteLine("SpecRun server is running. Press a key to stop");
                ConsoleKeyInfo key;
                // Any key brings up the prompt; only Y ends the loop, and any other answer goes
                // back to waiting for a key.
                do
                {
                    Console.ReadKey(true);
                    Console.Write("Quit? Are you sure? [Y/N] ");
                    key = Console.ReadKey();
                    Console.WriteLine();
                } while (key.Key != ConsoleKey.Y);
                Console.WriteLine("Stopping...");
                // Closes the hosts gracefully before the using block disposes them.
                serverHost.Close();
            }
        }

        [Action("Creates or resets the SpecRun server database")]
        public static void InitDatabase()
        {
            DatabaseInitializer.InitDatabase();
        }
    }
}

/*
 * Starts a console session, begins device discovery, then runs each typed line until input ends or
 * the session returns false, and disposes the session on exit.
 */
using System;
using System.Threading.Tasks;

namespace Configurator
{
    public static class Program
    {
        public static async Task Main()
        {
            using var session = new Session(Console.Out);
            session.StartDiscovery();
            Console.WriteLine("Configurator. Type help for the commands, quit to leave.");

            string line;
            while ((line = Console.ReadLine()) != null && await session.ExecuteAsync(line))
            {
            }
        }
    }
}

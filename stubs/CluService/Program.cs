// Stand-in for Azure's conversational language understanding (CLU) service: the program that serves CluServer.
using System;
using System.Threading;

namespace CluService
{
    /// <summary>
    /// Runs the stand-in CLU service: CluService URL PROJECT_FILE KEY, e.g. CluService http://127.0.0.1:5071/ SampleProject.json example-key
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: CluService URL PROJECT_FILE KEY");
                return 2;
            }

            using var server = new CluServer(args[0], args[1], args[2]);
            Console.WriteLine($"CLU stand-in serving project {server.ProjectName} on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

// Stands in for the cloud service that the app talks to: the command-line start of the server.
//   dotnet run --project stubs/CloudApi -- --seed stubs/CloudApi/seed.json --urls http://127.0.0.1:5080
using System;
using System.IO;
using Microsoft.Extensions.Hosting;

namespace CloudApi
{
    public static class Program
    {
        /// <summary>
        /// --seed FILE (default: seed.json beside the program), --urls URL (default http://127.0.0.1:5080).
        /// </summary>
        public static int Main(string[] args)
        {
            string seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
            string urls = "http://127.0.0.1:5080";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--seed")
                    seed = args[++i];
                else if (args[i] == "--urls")
                    urls = args[++i];
            }
            if (!File.Exists(seed))
            {
                Console.Error.WriteLine("Seed file not found: " + seed);
                return 1;
            }

            var server = CloudApiServer.Build(File.ReadAllText(seed), urls);
            server.StartAsync().Wait();
            Console.WriteLine("CloudApi listening on " + server.Address + " (seed " + Path.GetFileName(seed) + ")");
            server.App.WaitForShutdown();
            return 0;
        }
    }
}

using System;
using System.IO;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Model;

namespace ObveLor.Core.Model.Example
{
    /// <summary>
    /// Reads the view model JSON file named on the command line, prints the model type it holds and writes it back out
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE.json");
                return 2;
            }
            var serializer = new JsonViewModelSerializer();
            var data = serializer.DeSerialize<IdentifiedData>(File.ReadAllText(args[0]));
            Console.WriteLine(data.GetType().Name);
            Console.WriteLine(serializer.Serialize(data));
            return 0;
        }
    }
}

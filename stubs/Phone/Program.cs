// The phone stand-in's entry point: runs the app (or, with --agent, its background agent) and
// passes it the lines typed on standard input. See Phone.cs.
using System;
using System.IO;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var phone = new Phone(Console.Out);
            if (args.Length > 0 && args[0] == "--agent") return phone.RunAgent() ? 0 : 1;
            phone.Start(args.Length > 0 ? args[0] : null);
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null)
            {
                phone.Input(line);
            }
            if (!phone.Ended) phone.Input("exit");
            return phone.Crashed ? 1 : 0;
        }
    }
}

/*
 * The start: dotnet run --project example -- SCENE [DATA_FOLDER]
 * Loads the scene, then runs frames and the commands read from standard input until quit or the
 * end of the input.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: SCENE [DATA_FOLDER]   (scenes: Wheel, Marbles, Loadout)");
            return;
        }
        Host host = new Host(args[0], args.Length > 1 ? args[1] : "Data");
        Host.Wait(0.5f);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string read;
            while ((read = Console.ReadLine()) != null) lines.Add(read);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            if (!lines.TryTake(out string line, 1000 / 60))
            {
                Host.Frame();
                continue;
            }
            try
            {
                if (!host.Execute(line)) break;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }
    }
}

/*
 * The start: dotnet run --project example -- SCENE [DATA_FOLDER]
 * Loads the scene and reads commands from standard input until quit or the end of the input.
 */
using System;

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
        string line;
        while ((line = Console.ReadLine()) != null)
        {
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

using System;

namespace Example
{
    /// <summary>
    /// The start: loads MainMenu, then reads one command a line from standard input until it ends.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Host host = new Host(Console.Out);
            host.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Run(line);
            }
        }
    }
}

using System;
using UnityEngine;

namespace LaserMan.Example
{
    public static class Program
    {
        public static void Main()
        {
            Game.Start();
            string line;
            while (!Application.hasQuit && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine($"> {line}");
                Game.Run(line);
            }
            if (Application.hasQuit) Console.WriteLine("quit");
        }
    }
}

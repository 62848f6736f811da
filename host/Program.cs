using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: does the Unity player's part for the game. Boots the game, then reads one command a line from standard input
    /// (an input action's name with its value, `wait N`, `screen`) until the input ends.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            GameHost.Boot();

            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                foreach (string output in GameHost.Execute(line))
                {
                    Console.WriteLine(output);
                }
            }

            return EngineHost.ExitCode;
        }
    }
}

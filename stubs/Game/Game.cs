// Stand-in for the game client, which can't be had here: when started it leaves a plain sign that it
// ran, game-ran.txt in its current folder, and exits.
using System;
using System.IO;

static class Game
{
    private static void Main()
    {
        File.WriteAllText("game-ran.txt", DateTime.Now.ToString("o"));
    }
}

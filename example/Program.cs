// The start: plays the engine's part for the game's scene, turns typed commands into a phone's
// touches and keys, and prints what the screen would show. The first argument, if any, is a seed.
using System;
using System.Globalization;
using UnityEngine;

if (args.Length > 0)
    UnityEngine.Random.InitState(int.Parse(args[0]));
Scene scene = new Scene();
Print();
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    if (!Run(words))
    {
        Console.WriteLine("usage: tap | swipe up|down|left|right | wait SECONDS | pause | back");
        continue;
    }
    Print();
    if (Application.quitRequested)
    {
        Console.WriteLine("The game quit.");
        return;
    }
}

bool Run(string[] words)
{
    if (words.Length == 1 && words[0] == "tap")
        scene.Tap();
    else if (words.Length == 1 && words[0] == "pause")
        scene.Pause();
    else if (words.Length == 1 && words[0] == "back")
        scene.Back();
    else if (words.Length == 2 && words[0] == "swipe")
        return scene.Swipe(words[1]);
    else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) && seconds >= 0)
        scene.Wait(seconds);
    else
        return false;
    return true;
}

void Print()
{
    Console.WriteLine(scene.Status());
    Console.Write(scene.View());
}

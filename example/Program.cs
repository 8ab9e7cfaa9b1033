// Starts the game as the engine would: builds the scene, runs the first frame, then reads commands.
// The optional argument is the folder for saves (Application.persistentDataPath).
using System;
using UnityEngine;

if (args.Length > 0) Application.persistentDataPath = args[0];
Scene.Build();
Engine.Frame(Host.Step);
Console.Write(Host.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() == "") continue;
    Console.WriteLine("> " + line);
    var complaint = Host.Do(line);
    if (complaint != null) Console.WriteLine(complaint);
    Console.Write(Host.Screen());
}

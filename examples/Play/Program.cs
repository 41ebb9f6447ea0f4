using System;
using UnityEngine;

// The start: does the host's part. Builds the main menu, then runs frames on the commands read
// from standard input and prints the screen after each one.
Scenes.Register();
Host.LoadScene("MainMenu");
Console.WriteLine(Commands.Screen());
string line;
while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
{
    Console.WriteLine(Commands.Run(line));
}
// Unity writes the saved values when the application quits.
PlayerPrefs.Save();

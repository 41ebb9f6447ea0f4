/*
 * Every test shares the engine's static state, so test parallelization is turned off for the
 * assembly, and the constructor resets Host before it registers the scenes and loads the main
 * menu. The helpers return the latest screen text, its last line of buttons, or the first live
 * object or component.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as examples/Play does, with no saved values, and drives it through
/// the same typed commands.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        Console.SetError(TextWriter.Null);
        Host.Reset();
        PlayerPrefs.DeleteAll();
        Scenes.Register();
        Host.LoadScene("MainMenu");
    }

    protected static string Run(params string[] commands)
    {
        // With no commands this returns the current screen; otherwise it returns only the screen
        // printed after the last command.
        string screen = Commands.Screen();
        foreach (string command in commands) screen = Commands.Run(command);
        return screen;
    }

    protected static string Buttons(string screen) => screen.TrimEnd().Split('\n').Last();

    protected static string StartRace() => Run("click Play", "click ViaLatina", "wait 1");

    protected static GameObject Player => GameObject.Find("Player");

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

    protected static void Press(object owner, string buttonField)
    {
        var button = (UnityEngine.UI.Button)owner.GetType().GetField(buttonField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
        button.onClick.Invoke();
        Host.Frame();
    }
}

/*
 * Turns one typed line into frames of the running game and returns a text view of the screen after
 * them. Run parses the command, drives Host.Frame, Host.Touch or Host.Leave, then returns Screen's
 * listing, which names buttons through Label just as click matches them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The typed commands: each runs frames of 0.02 s, then the visible texts and buttons are printed.
/// </summary>
public static class Commands
{
    public static string Run(string line)
    {
        // Runs of spaces are dropped. An empty line gives no words and falls to default, which
        // returns the unknown-command message without running a frame.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : "";
        // The repeat count is the third word when it parses as an integer, else 1, so "key W 5"
        // runs five frames.
        int count = words.Length > 2 && int.TryParse(words[2], out int n) ? n : 1;
        switch (words.FirstOrDefault())
        {
            case "click":
                // Labels must match exactly. Where several buttons share one, such as Back, the
                // first pressable one the lookup returns is pressed.
                Button button = VisibleButtons().FirstOrDefault(b => b.interactable && Label(b) == arg);
                if (button == null) return $"No pressable button {arg}";
                button.onClick.Invoke();
                Host.Frame();
                break;
            case "key":
            case "hold":
                if (!Enum.TryParse(arg, true, out KeyCode key)) return $"Unknown key {arg}";
                // The key goes in the first array only on the first frame and in the second on
                // every frame; key and hold take the same path.
                for (int i = 0; i < count; i++) Host.Frame(i == 0 ? new[] { key } : null, new[] { key });
                break;
            case "steer":
                for (int i = 0; i < count; i++) Host.Frame(mouseX: float.Parse(arg, CultureInfo.InvariantCulture));
                break;
            case "wait":
                // A missing or non-numeric count gives one frame; zero or a negative count gives
                // none.
                for (int i = 0; i < (int.TryParse(arg, out int frames) ? frames : 1); i++) Host.Frame();
                break;
            case "touch":
            case "leave":
                GameObject target = GameObject.Find(arg), by = GameObject.Find(words.Length > 2 ? words[2] : "Player");
                if (target == null || by == null) return $"Nothing named {(target == null ? arg : words[2])}";
                if (words[0] == "touch") Host.Touch(by, target);
                else Host.Leave(by, target);
                Host.Frame();
                break;
            case "lift":
                GameObject.Find("Player").transform.position += Vector3.up * float.Parse(arg, CultureInfo.InvariantCulture);
                Host.Frame();
                break;
            default:
                return $"Unknown command: {line}";
        }
        return Screen();
    }

    /// <summary>
    /// The scene's name, the visible texts, then the visible buttons; one that can't be pressed is
    /// marked "(disabled)".
    /// </summary>
    public static string Screen()
    {
        var lines = new List<string> { $"== {Host.SceneName} ==" };
        lines.AddRange(UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None)
            .Where(t => t.text != "" && t.GetComponentInParent<Button>() == null)
            .Select(t => t.text));
        lines.Add(string.Join(" ", VisibleButtons().Select(b => b.interactable ? $"[{Label(b)}]" : $"[{Label(b)} (disabled)]")));
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    private static IEnumerable<Button> VisibleButtons() => UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None);

    /// <summary>
    /// A button with no text child is named by its GameObject. A text child holding an empty string
    /// gives an empty label, not the name.
    /// </summary>
    private static string Label(Button button) => button.GetComponentInChildren<TMP_Text>()?.text ?? button.name;
}

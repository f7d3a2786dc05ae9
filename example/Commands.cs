using System;
using System.Globalization;
using System.Linq;
using Dordevel.UI;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The input lines the host takes; see README.
public static class Commands
{
    public static void Execute(string line)
    {
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "click" when words.Length == 2 || (words.Length == 3 && int.TryParse(words[2], out _)):
                var index = words.Length > 2 ? int.Parse(words[2]) - 1 : 0;
                var clickable = Clickables(words[1]).ElementAtOrDefault(index);
                if (clickable == null)
                    Console.WriteLine($"No button '{words[1]}' here.");
                else
                    ((IPointerClickHandler)clickable).OnPointerClick(new PointerEventData(null));
                PlayerLoop.Frame();
                break;
            case "type" when words.Length > 1:
                var field = Find<InputField>(words[1]).FirstOrDefault();
                if (field == null)
                    Console.WriteLine($"No field '{words[1]}' here.");
                else
                {
                    field.text = words.Length > 2 ? words[2] : string.Empty;
                    field.onEndEdit.Invoke(field.text);
                }
                PlayerLoop.Frame();
                break;
            case "swipe" when words.Length > 1:
                var area = Find<SwipeArea>(null).FirstOrDefault();
                var start = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
                var end = start + Vector2.right * Mathf.Min(UnityEngine.Screen.width, UnityEngine.Screen.height) * (words[1] == "left" ? -0.2f : 0.2f);
                area?.OnPointerDown(new PointerEventData(null) { position = start });
                area?.OnDrag(new PointerEventData(null) { position = end });
                area?.OnPointerUp(new PointerEventData(null) { position = end });
                PlayerLoop.Frame();
                break;
            case "steer" when words.Length == 3 && Number(words[1], out var x) && Number(words[2], out var y):
                Input.SetAxis("Horizontal", x);
                Input.SetAxis("Vertical", y);
                break;
            case "back":
                Input.PressKey(KeyCode.Escape);
                PlayerLoop.Frame();
                break;
            case "wait" when words.Length == 2 && Number(words[1], out var seconds):
                PlayerLoop.Run(seconds);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("Commands: click NAME [N], type NAME TEXT, swipe left|right, steer X Y, back, wait SECONDS, show");
                break;
        }
    }

    // The active widgets of that name on the top screen (none while a new scene has none yet); any name when it is null.
    public static T[] Find<T>(string name) where T : Component =>
        ScreenController.Top?.GetComponentsInChildren<T>().Where(c => name == null || Name(c) == name).ToArray() ?? new T[0];

    private static Selectable[] Clickables(string name) => Find<Selectable>(name).Where(s => s is IPointerClickHandler).ToArray();

    private static bool Number(string word, out float value) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    // The top screen's texts and buttons, after the loading screen's texts while a scene loads.
    private static void Show()
    {
        var top = ScreenController.Top;
        foreach (var screen in new Component[] { Loading.Instance, top }.Where(s => s && s.gameObject.activeInHierarchy))
        {
            Console.WriteLine($"[{screen.name}]");
            foreach (var text in screen.GetComponentsInChildren<Text>().Where(t => t.text.Length > 0))
                Console.WriteLine($"  {Path(text.transform, screen.transform)}: {text.text}");
        }
        var buttons = Clickables(null).Select(s =>
            Name(s) + (s is Toggle toggle ? (toggle.isOn ? " [x]" : " [ ]") : string.Empty) + (s.interactable ? string.Empty : " (disabled)"));
        Console.WriteLine($"  buttons: {string.Join(", ", buttons)}");
    }

    private static string Path(Transform transform, Transform root) =>
        transform == root || transform.parent == root ? Name(transform) : Path(transform.parent, root) + "/" + Name(transform);

    // Clones are named as their originals.
    private static string Name(UnityEngine.Object o) => o.name.Replace("(Clone)", string.Empty);
}

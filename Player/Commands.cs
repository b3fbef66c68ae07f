using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pelrimex.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The typed commands: what a player's hands do. NAME is an active GameObject's name or a path
    /// `A/B/C` starting at any active object; `#N` picks the N-th active child (from 0, in the order
    /// `show` lists them).
    /// </summary>
    public static class Commands
    {
        public static void Run(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            switch (words[0])
            {
                case "click" when words.Length == 2: Click(words[1]); break;
                case "drag" when words.Length == 3: Drag(words[1], words[2]); break;
                case "set" when words.Length == 3: Set(words[1], words[2]); break;
                case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    Engine.Wait(seconds); break;
                case "key" when words.Length == 3 && Enum.TryParse<KeyCode>(words[1], out var key) && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var held):
                    Key(key, held); break;
                case "show" when words.Length <= 2: Show(words.Length == 2 ? words[1] : null); break;
                default:
                    Console.WriteLine($"Unknown command: {line} (commands: click NAME, drag FROM TO, set NAME VALUE, key KEY SECONDS, wait SECONDS, show [NAME])");
                    break;
            }
        }

        static void Click(string name)
        {
            var target = Find(name);
            if (!target) return;
            // As a pointer would, a click on a label or an image goes to the control it is part of.
            var go = target;
            while (go.transform.parent && !go.GetComponent<Button>() && !go.GetComponent<Toggle>() && !go.GetComponent<UiActionSlot>() && !go.GetComponent<UiDragHandler>())
                go = go.transform.parent.gameObject;
            var button = go.GetComponent<Button>();
            var toggle = go.GetComponent<Toggle>();
            if (button)
            {
                if (button.interactable && button.enabled) button.onClick.Invoke();   // a disabled Button gets no pointer events
                else Console.WriteLine($"Not interactable: {name}");
            }
            else if (toggle)
            {
                if (toggle.interactable) toggle.isOn = !toggle.isOn;
                else Console.WriteLine($"Not interactable: {name}");
            }
            else
            {
                // Anything else (a slot, a drawer's cell, the play area, an enemy in the world): a
                // tap where the named object is on screen.
                var at = ScreenPosition(target);
                EventSystem.current.PointerDown(at);
                Engine.Frame();
                EventSystem.current.PointerUp(at);
            }
        }

        static void Drag(string fromName, string toName)
        {
            var from = Find(fromName);
            var to = Find(toName);
            if (!from || !to) return;
            Vector2 a = ScreenPosition(from), b = ScreenPosition(to);
            const int steps = 20; // a third of a second: longer than a tap
            EventSystem.current.PointerDown(a);
            for (int i = 1; i <= steps; i++)
            {
                Engine.Frame();
                EventSystem.current.PointerMove(Vector2.Lerp(a, b, (float)i / steps));
            }
            EventSystem.current.PointerUp(b);
        }

        /// <summary>A key held down for that long (0: pressed and let go before the next frame).</summary>
        static void Key(KeyCode key, float seconds)
        {
            Input.SetKey(key, true);
            Engine.Wait(seconds);
            Input.SetKey(key, false);
        }

        static void Set(string name, string value)
        {
            var go = Find(name);
            if (!go) return;
            var slider = go.GetComponent<Slider>();
            var toggle = go.GetComponent<Toggle>();
            if (slider && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                slider.value = number;
            else if (toggle && value is "on" or "true" or "1" or "off" or "false" or "0")
                toggle.isOn = value is "on" or "true" or "1";
            else Console.WriteLine($"Cannot set {name} to {value} (a slider takes a number, a toggle on/off)");
        }

        /// <summary>
        /// Without NAME: every loaded scene's active objects; the parts of non-UI objects (no
        /// RectTransform) that are not UI either are counted, not listed (`show NAME` lists them).
        /// Identical sibling leaves are listed once with their count.
        /// </summary>
        static void Show(string name)
        {
            var go = name == null ? null : Find(name);
            if (name != null && !go) return;
            var lines = name == null
                ? Merge(Engine.RootObjects().Where(r => r.activeSelf).Select(r => Lines(r.transform, 0, false)))
                : Lines(go.transform, 0, true);
            foreach (var line in lines) Console.WriteLine(line);
        }

        static List<string> Lines(Transform t, int depth, bool all)
        {
            var line = new string(' ', depth * 2) + t.gameObject.name;
            var text = t.GetComponent<TMP_Text>();
            if (text && text.enabled) line += $" \"{text.text.Replace("\n", "\\n")}\"";
            var button = t.GetComponent<Button>();
            if (button) line += button.interactable && button.enabled ? " [button]" : " [button, not interactable]";
            var toggle = t.GetComponent<Toggle>();
            if (toggle) line += toggle.isOn ? " [toggle on]" : " [toggle off]";
            // A piece is an image: the sprite a slot shows names it (e.g. Bomb0).
            var image = t.GetComponent<Image>();
            if (image && image.enabled && image.sprite && InSlot(t)) line += $" [{image.sprite.name}]";
            var slider = t.GetComponent<Slider>();
            if (slider) line += FormattableString.Invariant($" [slider {slider.value:0.##}]");
            // A part-transparent group (e.g. a dim), and what is heard: a playing AudioSource's clip and volume.
            var group = t.GetComponent<CanvasGroup>();
            if (group && group.alpha > 0 && group.alpha < 1) line += FormattableString.Invariant($" [alpha {group.alpha:0.##}]");
            var source = t.GetComponent<AudioSource>();
            if (source && source.isPlaying) line += FormattableString.Invariant($" [playing {source.clip.name}, volume {source.volume:0.##}]");
            // What lies outside the screen is not seen: it is named, its contents are not.
            if (OffScreen(t)) return new List<string> { line + " [off screen]" };
            var children = ActiveChildren(t).ToList();
            if (!all && !(t is RectTransform))
            {
                int hidden = children.RemoveAll(c => !(c is RectTransform));
                if (hidden > 0) line += $" ({hidden} objects)";
            }
            var lines = new List<string> { line };
            lines.AddRange(Merge(children.Select(c => Lines(c, depth + 1, all))));
            return lines;
        }

        static bool InSlot(Transform t)
        {
            for (; t; t = t.parent)
                if (t.GetComponent<UiActionSlot>()) return true;
            return false;
        }

        static IEnumerable<string> Merge(IEnumerable<List<string>> siblings)
        {
            var groups = new List<(List<string> lines, int count)>();
            foreach (var lines in siblings)
            {
                if (lines.Count == 1 && groups.Count > 0 && groups[^1].lines.Count == 1 && groups[^1].lines[0] == lines[0])
                    groups[^1] = (lines, groups[^1].count + 1);
                else groups.Add((lines, 1));
            }
            return groups.SelectMany(g => g.count == 1 ? g.lines : new List<string> { $"{g.lines[0]} (x{g.count})" });
        }

        /// <summary>The object by name or path; prints a line and returns null when there is none.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Split('/');
            IEnumerable<Transform> candidates = parts[0].StartsWith("#")
                ? Nth(Engine.RootObjects().Where(r => r.activeSelf).Select(r => r.transform), parts[0])
                : AllActive().Where(t => t.gameObject.name == parts[0]);
            foreach (var part in parts.Skip(1))
                candidates = candidates.SelectMany(t => part.StartsWith("#")
                    ? Nth(ActiveChildren(t), part)
                    : ActiveChildren(t).Where(c => c.gameObject.name == part));
            var found = candidates.FirstOrDefault();
            if (!found) Console.WriteLine($"No active object: {path}");
            return found ? found.gameObject : null;
        }

        static IEnumerable<Transform> Nth(IEnumerable<Transform> list, string part)
            => int.TryParse(part.Substring(1), out var n) ? list.Skip(n).Take(1) : Enumerable.Empty<Transform>();

        static IEnumerable<Transform> ActiveChildren(Transform t)
        {
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf) yield return t.GetChild(i);
        }

        static IEnumerable<Transform> AllActive()
        {
            var stack = new Stack<Transform>(Engine.RootObjects().Where(r => r.activeSelf).Select(r => r.transform).Reverse());
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                yield return t;
                foreach (var child in ActiveChildren(t).Reverse()) stack.Push(child);
            }
        }

        /// <summary>The screen point at the centre of the object's rect (or its position), through the camera.</summary>
        public static Vector2 ScreenPosition(GameObject go)
        {
            var rect = go.GetComponent<RectTransform>();
            var world = rect ? rect.TransformPoint(rect.rect.min + rect.rect.size / 2) : go.transform.position;
            return RectTransformUtility.WorldToScreenPoint(Camera.main, world);
        }

        /// <summary>True when the object's rect lies wholly outside the screen.</summary>
        static bool OffScreen(Transform t)
        {
            var rect = t.GetComponent<RectTransform>();
            if (!rect || !Camera.main) return false;
            var r = rect.rect;
            Vector2 a = RectTransformUtility.WorldToScreenPoint(Camera.main, rect.TransformPoint(r.min));
            Vector2 b = RectTransformUtility.WorldToScreenPoint(Camera.main, rect.TransformPoint(r.min + r.size));
            return Math.Max(a.x, b.x) <= 0 || Math.Min(a.x, b.x) >= Screen.width
                || Math.Max(a.y, b.y) <= 0 || Math.Min(a.y, b.y) >= Screen.height;
        }
    }
}

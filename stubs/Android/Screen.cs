// Part of the Android stand-in: the phone's screen as text in a terminal. It prints the page in
// front (labels, entries, pickers, switches, images, list rows, web text) and the open dialogs,
// numbering what can be tapped, typed into or toggled, and takes commands one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Plugin.BLE;
using Plugin.Geolocator;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        static readonly List<object> _items = new List<object>();
        static readonly List<string> _notes = new List<string>();

        public static Uri LastOpenedUri { get; set; }

        public static TextWriter Output { get; set; } = Console.Out;

        public static void Note(string text)
        {
            lock (_notes) _notes.Add(text);
        }

        /// <summary>Page.DisplayAlert shows as an open dialog until ok or cancel.</summary>
        internal static async void ShowAlert(AlertArguments arguments)
        {
            var dialog = UserDialogs.Show(new OpenDialog
            {
                Title = arguments.Title,
                Message = arguments.Message,
                OkText = arguments.Accept ?? arguments.Cancel,
                CancelText = arguments.Accept != null ? arguments.Cancel : null
            });
            arguments.SetResult(await dialog.Answer == 1 && arguments.Accept != null);
        }

        public static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView list:
                    var cells = list.TemplatedItems;
                    return Enumerable.Range(0, cells.Count).Select(i => (Element)cells[i]);
                case ViewCell cell:
                    return cell.View != null ? new Element[] { cell.View } : new Element[0];
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        /// <summary>The screen as text; numbers what the commands can act on.</summary>
        public static string Render()
        {
            _items.Clear();
            var text = new StringBuilder();
            var page = Platform.CurrentPage;
            if (page != null)
            {
                Platform.AttachRenderers(page);
                text.AppendLine($"== {page.GetType().Name} ==");
                Write(page, text);
            }
            lock (_notes)
            {
                foreach (var note in _notes) text.AppendLine($"* {note}");
                _notes.Clear();
            }
            foreach (var dialog in UserDialogs.Open)
            {
                if (dialog.IsLoading)
                {
                    text.AppendLine($"-- loading: {dialog.Title}");
                    continue;
                }
                text.AppendLine($"-- dialog: {string.Join(": ", new[] { dialog.Title, dialog.Message }.Where(s => !string.IsNullOrEmpty(s)))}");
                if (dialog.Choices != null)
                    for (var i = 0; i < dialog.Choices.Count; i++) text.AppendLine($"   pick {i + 1}: {dialog.Choices[i]}");
                if (dialog.OkText != null) text.AppendLine($"   ok: {dialog.OkText}");
                if (dialog.CancelText != null) text.AppendLine($"   cancel: {dialog.CancelText}");
            }
            return text.ToString();
        }

        static bool Shown(Element element) => !(element is VisualElement visual) || (visual.IsVisible && visual.Opacity > 0);

        static string Number(object item)
        {
            _items.Add(item);
            return $"[{_items.Count}]";
        }

        static void Write(Element element, StringBuilder text)
        {
            if (!Shown(element)) return;
            switch (element)
            {
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    text.AppendLine($"{Number(view)} {Texts(view)}{(view.IsEnabled ? "" : " (disabled)")}");
                    return;
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text)) text.AppendLine(label.Text);
                    return;
                case Entry entry:
                    text.AppendLine($"{Number(entry)} entry: {entry.Text} ({entry.Placeholder})");
                    return;
                case Picker picker:
                    text.AppendLine($"{Number(picker)} picker: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}");
                    return;
                case Switch toggle:
                    text.AppendLine($"{Number(toggle)} switch: {(toggle.IsToggled ? "on" : "off")}");
                    return;
                case Slider slider:
                    text.AppendLine($"slider: {slider.Value} of {slider.Maximum}");
                    return;
                case Image image:
                    text.AppendLine(ImageName(image));
                    return;
                case WebView web:
                    text.AppendLine((Platform.GetRenderer(web) as ViewRenderer<WebView, global::Android.Webkit.WebView>)?.Control.Text);
                    return;
                case ListView list:
                    var cells = list.TemplatedItems;
                    for (var i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        text.AppendLine($"{Number((list, i, cell))} {Texts(cell, skipTappable: true)}");
                        foreach (var child in Children(cell)) WriteTappable(child, text);
                    }
                    return;
            }
            foreach (var child in Children(element)) Write(child, text);
        }

        static void WriteTappable(Element element, StringBuilder text)
        {
            if (!Shown(element)) return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Write(view, text);
            else
                foreach (var child in Children(element)) WriteTappable(child, text);
        }

        static string ImageName(Image image) => image.Source is FileImageSource file ? $"({file.File})" : "";

        static string Texts(Element element, bool skipTappable = false)
        {
            var parts = new List<string>();
            void Collect(Element e)
            {
                if (!Shown(e)) return;
                if (skipTappable && e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return;
                if (e is Label label && !string.IsNullOrEmpty(label.Text)) parts.Add(label.Text.Trim());
                if (e is Image image) parts.Add(ImageName(image));
                foreach (var child in Children(e)) Collect(child);
            }
            Collect(element);
            return string.Join("  ", parts.Where(p => p != ""));
        }

        /// <summary>Carries out one command on the main thread; returns what went wrong, or null.</summary>
        public static string Execute(string command)
        {
            var words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return null;
            int.TryParse(words.Length > 1 ? words[1] : "", out var number);
            var item = number >= 1 && number <= _items.Count ? _items[number - 1] : null;
            var dialog = UserDialogs.Open.LastOrDefault(d => !d.IsLoading);
            switch (words[0])
            {
                case "show":
                    return null;
                case "tap":
                    switch (item)
                    {
                        case View view when view.GestureRecognizers.Any():
                            if (!view.IsEnabled) return $"{number} is disabled";
                            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(view);
                            return null;
                        case Picker picker:
                            (Platform.GetRenderer(picker) as ViewRenderer<Picker, global::Android.Widget.EditText>)?.Control.Click?.Invoke();
                            return null;
                        case ValueTuple<ListView, int, Cell> row:
                            row.Item1.NotifyRowTapped(row.Item2, row.Item3);
                            return null;
                    }
                    return $"Nothing to tap at {number}";
                case "type":
                    if (!(item is Entry entry)) return $"No entry at {number}";
                    entry.Text = words.Length > 2 ? words[2] : "";
                    return null;
                case "toggle":
                    if (!(item is Switch toggle)) return $"No switch at {number}";
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case "pick":
                    if (dialog?.Choices == null || number < 1 || number > dialog.Choices.Count) return $"No choice {number}";
                    dialog.Close(99 + number);
                    return null;
                case "ok":
                case "cancel":
                    if (dialog == null) return "No dialog is open";
                    dialog.Close(words[0] == "ok" ? 1 : 0);
                    return null;
                case "sleep":
                    global::Android.App.Activity.Foreground.Pause();
                    return null;
                case "resume":
                    global::Android.App.Activity.Foreground.Restart();
                    return null;
                case "bluetooth":
                    CrossBluetoothLE.Current.IsOn = words.ElementAtOrDefault(1) == "on";
                    return null;
                case "location":
                    CrossGeolocator.Current.IsGeolocationEnabled = words.ElementAtOrDefault(1) == "on";
                    return null;
            }
            return $"Unknown command: {command}";
        }

        /// <summary>
        /// Reads commands one a line until quit or the end of the input, printing the screen after each.
        /// </summary>
        public static void RunConsole(TextReader input)
        {
            Thread.Sleep(1000);
            Output.Write(MainLoop.Invoke(Render));
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                if (line == "quit") break;
                Output.WriteLine($"> {line}");
                if (line.StartsWith("wait"))
                {
                    Thread.Sleep((int)(double.Parse(line.Substring(4), System.Globalization.CultureInfo.InvariantCulture) * 1000));
                }
                else
                {
                    var error = MainLoop.Invoke(() => Execute(line));
                    if (error != null) Output.WriteLine(error);
                    Thread.Sleep(500);
                }
                Output.Write(MainLoop.Invoke(Render));
            }
        }
    }

    /// <summary>Does what Android's launcher does: starts an activity on the main thread.</summary>
    public static class Launcher
    {
        public static void Start(Type activity)
        {
            MainLoop.Start();
            MainLoop.Post(() => global::Android.App.Activity.Launch(activity));
        }
    }
}

// Stand-in for the renderer: a text console. It starts the app on the platform stand-in, then reads
// commands from standard input, one a line, and runs each on the main thread: show, tap NAME,
// type NAME TEXT, pick NAME INDEX, answer TEXT, wait SECONDS, plot FILE, touch [X Y], back, quit.
// NAME is an element's x:Name or registered name, LIST#ROW/NAME an element in a list row; an
// unnamed control is called by its kind and number on the page (entry1, button2, ...), as show
// prints it. As a renderer, it lays the page on screen out at the screen's size before each command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Phoneword;
using SkiaSharp;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public static class Program
    {
        class Item
        {
            public Element Element;
            public string Kind;
            public string Name;
            public bool Visible;
        }

        static readonly FieldInfo scopeNames = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void Main()
        {
            Platform.Init();
            Application app = Platform.Start(() => new App());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                if (line == "quit") break;
                try
                {
                    // Lays the page out at full screen size before every command, where an Android
                    // renderer lays out only when the size or content changes.
                    Platform.Run(LayOut);
                    Execute(line);
                    Platform.Run(() => { });
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR " + (e is AggregateException && e.InnerException != null ? e.InnerException : e).Message);
                }
            }
            // Leaving the app sends its sleep, which stores its properties.
            Platform.Run(() => app.SendSleep());
        }

        static void Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string[] args = rest.Split(new[] { ' ' }, 2);
            string text = args.Length > 1 ? args[1] : "";
            switch (words[0])
            {
                case "show": Platform.Run(Show); break;
                case "tap": Platform.Run(() => Tap(rest)); break;
                case "type": Platform.Run(() => TypeText(args[0], text)); break;
                case "pick": Platform.Run(() => Pick(args[0], int.Parse(text))); break;
                case "answer": Platform.Answer(rest); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); break;
                case "plot": Platform.Run(() => Plot(rest)); break;
                case "touch": Platform.Run(() => Touch(rest)); break;
                case "back":
                    Platform.Run(() =>
                    {
                        // The navigation page asks its current page first and pops if the page leaves it.
                        if (!Application.Current.MainPage.SendBackButtonPressed()) Console.WriteLine("BACK not handled: the platform would close the app");
                    });
                    break;
                default: throw new ArgumentException("Unknown command: " + words[0]);
            }
        }

        /// <summary>
        /// As a renderer does: enables every element of the page on screen on the platform, so that
        /// Xamarin.Forms measures and lays it out, and lays the page out at the screen's size.
        /// </summary>
        static void LayOut()
        {
            Page page = Platform.CurrentPage;
            foreach (VisualElement element in page.Descendants().OfType<VisualElement>()) element.IsPlatformEnabled = true;
            page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
        }

        static void Show()
        {
            Page page = Platform.CurrentPage;
            Console.WriteLine("PAGE " + page.GetType().Name);
            foreach (Item item in Items(page).Where(i => i.Visible))
            {
                Console.WriteLine(OneLine(item.Kind + " " + Describe(item)));
                if (item.Element is ListView list)
                {
                    for (int row = 0; row < list.TemplatedItems.Count; row++)
                    {
                        Cell cell = list.TemplatedItems[row];
                        IEnumerable<string> parts = cell is TextCell textCell
                            ? new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))
                            : Items(cell).Where(i => i.Visible).Select(Describe);
                        Console.WriteLine(OneLine("  #" + row + " " + string.Join(" | ", parts)));
                    }
                }
            }
            foreach (object dialog in Platform.Dialogs) Console.WriteLine("waiting: " + Platform.Describe(dialog));
        }

        static string OneLine(string text) => text.TrimEnd().Replace("\r", "").Replace("\n", "\\n");

        static string Describe(Item item)
        {
            string name = item.Name == null ? "" : item.Name + " ";
            switch (item.Element)
            {
                case Label label: return name + "\"" + (label.Text ?? label.FormattedText?.ToString()) + "\"" + (Tappable(label) ? " (tap)" : "");
                case InputView input: return name + "= " + input.GetValue(item.Element is Editor ? Editor.TextProperty : Entry.TextProperty) + (input.IsEnabled ? "" : " (disabled)");
                case Button button: return name + "\"" + button.Text + "\"" + Enabled(button);
                case ImageButton button: return name + "[" + (button.Source as FileImageSource)?.File + "]" + Enabled(button);
                case Picker picker:
                    return name + "= " + picker.SelectedIndex + " " + picker.SelectedItem + " ("
                        + string.Join(" | ", picker.Items.Select((t, i) => i + " " + t)) + ")";
                case CheckBox box: return name + (box.IsChecked ? "[x]" : "[ ]");
                case RadioButton radio: return name + "\"" + radio.Content + "\" " + (radio.IsChecked ? "(o)" : "( )");
                case Switch toggle: return name + (toggle.IsToggled ? "on" : "off");
                case ListView list: return name + "(" + list.TemplatedItems.Count + " rows)";
            }
            return name.TrimEnd();
        }

        static string Enabled(VisualElement element) => element.IsEnabled ? " enabled" : " disabled";

        static bool Tappable(Element element) =>
            element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>The elements the console shows and finds under root, in order, with their names.</summary>
        static List<Item> Items(Element root)
        {
            var items = new List<Item>();
            var counts = new Dictionary<string, int>();
            Walk(root, root, true, items, counts);
            return items;
        }

        static void Walk(Element element, Element root, bool visible, List<Item> items, Dictionary<string, int> counts)
        {
            visible &= !(element is VisualElement ve) || ve.IsVisible;
            string kind = Kind(element);
            if (kind != null)
            {
                string name = NameOf(element, root);
                if (name == null && kind != "label" && kind != "plot")
                {
                    counts.TryGetValue(kind, out int n);
                    counts[kind] = ++n;
                    name = kind + n;
                }
                items.Add(new Item { Element = element, Kind = kind, Name = name, Visible = visible });
            }
            if (element is ListView) return;
            IEnumerable<Element> children = element is ViewCell cell ? new Element[] { cell.View } : ((IElementController)element).LogicalChildren;
            foreach (Element child in children.Where(c => c != null).ToList()) Walk(child, root, visible, items, counts);
        }

        static string Kind(Element element)
        {
            switch (element)
            {
                case Label _: return "label";
                case Editor _: return "editor";
                case Entry _: return "entry";
                case Button _: case ImageButton _: return "button";
                case Picker _: return "picker";
                case CheckBox _: return "checkbox";
                case RadioButton _: return "radio";
                case Switch _: return "switch";
                case ListView _: return "list";
            }
            if (element.GetType().GetProperty("LastFrame") != null) return "plot";
            return Tappable(element) ? "tap" : null;
        }

        /// <summary>
        /// An element's x:Name (XAML keeps it as StyleId), else the name it is registered under in a name
        /// scope, else the field that holds it in a page or view built in code, up to root.
        /// </summary>
        static string NameOf(Element element, Element root)
        {
            if (!string.IsNullOrEmpty(element.StyleId)) return element.StyleId;
            for (Element owner = element; owner != null; owner = owner == root ? null : owner.Parent)
            {
                if (NameScope.GetNameScope(owner) is NameScope scope)
                {
                    foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)scopeNames.GetValue(scope))
                        if (entry.Value == element) return entry.Key;
                }
                for (Type type = owner.GetType(); type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) == element) return field.Name;
                }
            }
            return null;
        }

        /// <summary>Finds NAME on the current page, or LIST#ROW/NAME in a list row.</summary>
        static Item Find(string name)
        {
            Page page = Platform.CurrentPage;
            int hash = name.IndexOf('#');
            if (hash < 0) return Visible(Items(page).FirstOrDefault(i => i.Name == name), name);
            string[] rowPath = name.Substring(hash + 1).Split(new[] { '/' }, 2);
            Cell cell = Row(name.Substring(0, hash), int.Parse(rowPath[0]));
            if (rowPath.Length == 1) return new Item { Element = cell, Kind = "row", Name = name, Visible = true };
            return Visible(Items(cell).FirstOrDefault(i => i.Name == rowPath[1]), name);
        }

        static Item Visible(Item item, string name)
        {
            if (item == null) throw new ArgumentException("No element " + name + " on " + Platform.CurrentPage.GetType().Name);
            if (!item.Visible) throw new InvalidOperationException(name + " is not visible");
            return item;
        }

        static ListView List(string name)
        {
            return Find(name).Element as ListView ?? throw new ArgumentException(name + " is not a list");
        }

        static Cell Row(string listName, int row)
        {
            ListView list = List(listName);
            if (row < 0 || row >= list.TemplatedItems.Count) throw new ArgumentException(listName + " has no row " + row);
            return list.TemplatedItems[row];
        }

        static void Tap(string name)
        {
            Item item = Find(name);
            // A tap on a disabled control is an error here; on the device, such a tap does
            // nothing.
            if (item.Element is VisualElement ve && !ve.IsEnabled) throw new InvalidOperationException(name + " is disabled");
            switch (item.Element)
            {
                case Button button: button.SendClicked(); return;
                case ImageButton button: button.SendClicked(); return;
                case CheckBox box: box.IsChecked = !box.IsChecked; return;
                case RadioButton radio: radio.IsChecked = true; return;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return;
                case Cell cell: TapRow(cell); return;
                case View view when Tappable(view):
                    // Each tap recognizer gets one tap, whatever its NumberOfTapsRequired. On
                    // Android, a recognizer that needs two taps fires only on a double tap.
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
                    return;
            }
            throw new InvalidOperationException(name + " cannot be tapped");
        }

        static void TapRow(Cell cell)
        {
            var list = (ListView)cell.Parent;
            list.NotifyRowTapped(list.TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
        }

        static void TypeText(string name, string text)
        {
            Item item = Find(name);
            if (!(item.Element is InputView input)) throw new InvalidOperationException(name + " takes no text");
            if (!input.IsEnabled) throw new InvalidOperationException(name + " is disabled");
            if (input is Entry entry)
            {
                // Sets the whole text in one step, so TextChanged fires once, and then sends
                // Completed. A keyboard on Android changes Text with each keystroke and sends
                // Completed only when its action key is pressed.
                entry.Text = text;
                entry.SendCompleted();
            }
            else
            {
                ((Editor)input).Text = text;
                ((Editor)input).SendCompleted();
            }
        }

        static void Pick(string name, int index)
        {
            Item item = Find(name);
            if (item.Element is Picker picker)
            {
                if (index < -1 || index >= picker.Items.Count) throw new ArgumentException(name + " has no item " + index);
                picker.SelectedIndex = index;
            }
            else if (item.Element is ListView)
            {
                TapRow(Row(name, index));
            }
            else throw new InvalidOperationException(name + " is neither a picker nor a list");
        }

        /// <summary>Saves the last frame painted by the page's plot canvas (SKCanvasView.LastFrame) as PNG.</summary>
        static void Plot(string file)
        {
            Item plot = Items(Platform.CurrentPage).FirstOrDefault(i => i.Visible && i.Kind == "plot" && i.Element.GetType().GetProperty("LastFrame").GetValue(i.Element) != null)
                ?? throw new InvalidOperationException("No plot painted on " + Platform.CurrentPage.GetType().Name);
            var image = (SKImage)plot.Element.GetType().GetProperty("LastFrame").GetValue(plot.Element);
            using (SKData png = image.Encode(SKEncodedImageFormat.Png, 100))
            using (FileStream stream = File.Create(file))
            {
                png.SaveTo(stream);
            }
            Console.WriteLine("PLOT " + Path.GetFullPath(file) + " " + image.Width + "x" + image.Height);
        }

        static TouchTrackingPoint touched;

        /// <summary>
        /// "touch X Y" presses the page's plot at pixel X, Y of its image (as plot saves it) and holds
        /// the touch; "touch" releases it. The touch goes to the plot's TouchEffect as the platform
        /// reports one: in view units, relative to the element that carries the effect.
        /// </summary>
        static void Touch(string point)
        {
            Item plot = Items(Platform.CurrentPage).FirstOrDefault(i => i.Visible && i.Kind == "plot")
                ?? throw new InvalidOperationException("No plot on " + Platform.CurrentPage.GetType().Name);
            Element owner = plot.Element;
            while (owner != null && !owner.Effects.OfType<TouchEffect>().Any()) owner = owner.Parent;
            if (owner == null) throw new InvalidOperationException("The plot takes no touch");
            TouchActionType type = TouchActionType.Released;
            if (point.Length > 0)
            {
                float[] xy = point.Split(' ').Select(t => float.Parse(t, CultureInfo.InvariantCulture) / (float)Device.Info.ScalingFactor).ToArray();
                touched = new TouchTrackingPoint(xy[0], xy[1]);
                type = TouchActionType.Pressed;
            }
            // Only Pressed and Released are sent, always with id 1 and with no Moved between them.
            // Android's touch effect also reports each move of the finger.
            owner.Effects.OfType<TouchEffect>().First().OnTouchAction(owner, new TouchActionEventArgs(1, type, touched));
            Console.WriteLine(point.Length > 0 ? "TOUCH held at " + point : "TOUCH released");
        }
    }
}

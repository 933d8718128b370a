using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;

namespace Phoneword.Tests
{
    /// <summary>
    /// Presses and reads the page on screen through its own elements, on the main thread; waits
    /// on the test thread, polling with a deadline.
    /// </summary>
    static class Drive
    {
        public static void Until(Func<bool> condition, string what, double seconds = 5)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!Host.Platform.Run(condition))
            {
                if (DateTime.Now > deadline) throw new TimeoutException(what);
                Thread.Sleep(50);
            }
        }

        /// <summary>The oldest dialog waiting for an answer, as the platform prints it.</summary>
        public static string Dialog()
        {
            Until(() => Host.Platform.Dialogs.Count > 0, "a dialog");
            return Host.Platform.Describe(Host.Platform.Dialogs[0]);
        }

        /// <summary>An element by its x:Name: the field that holds it (pages built in code keep them in fields too).</summary>
        public static T Named<T>(Element owner, string name) where T : class
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        static Page Current => Host.Platform.CurrentPage;

        /// <summary>Clicks the current page's button (or image button) of that name, or else with that text.</summary>
        public static void Click(string nameOrText)
        {
            Host.Platform.Run(() =>
            {
                FieldInfo field = Current.GetType().GetField(nameOrText, BindingFlags.Instance | BindingFlags.NonPublic);
                object button = field != null ? field.GetValue(Current) : Current.Descendants().OfType<Button>().Single(b => b.Text == nameOrText);
                if (button is ImageButton image) image.SendClicked();
                else ((Button)button).SendClicked();
            });
        }

        public static string Text(string name)
        {
            return Host.Platform.Run(() =>
            {
                Element e = Named<Element>(Current, name);
                return e is Label label ? label.Text : ((InputView)e).GetValue(Entry.TextProperty) as string;
            });
        }

        public static bool Enabled(string name)
        {
            return Host.Platform.Run(() => Named<VisualElement>(Current, name).IsEnabled);
        }

        public static void Type(string entry, string text)
        {
            Host.Platform.Run(() => Named<Entry>(Current, entry).Text = text);
        }

        public static void Check(string radio)
        {
            Host.Platform.Run(() => Named<RadioButton>(Current, radio).IsChecked = true);
        }

        public static void TapRow(string list, int row)
        {
            Host.Platform.Run(() =>
            {
                ListView lst = Named<ListView>(Current, list);
                lst.NotifyRowTapped(row, lst.TemplatedItems[row]);
            });
        }

        public static T Expect<T>() where T : Page
        {
            Until(() => Current is T, "page " + typeof(T).Name);
            return (T)Current;
        }
    }
}

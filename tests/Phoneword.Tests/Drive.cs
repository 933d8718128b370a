using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;

namespace Phoneword.Tests
{
    /// <summary>
    /// A user's steps on the page on screen, run on the main thread through the page's own elements
    /// and handlers (a step may be called there too); Until and what waits poll from the test thread.
    /// </summary>
    static class Drive
    {
        public static Page Current => Host.Platform.CurrentPage;

        /// <summary>Polls the condition (on the main thread) until it holds or the time is up.</summary>
        public static void Until(Func<bool> condition, string what, double seconds = 5)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!Host.Platform.Run(condition))
            {
                if (DateTime.Now > deadline) throw new TimeoutException("waited " + seconds + " s for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until the page on screen is a T.</summary>
        public static T OnPage<T>() where T : Page
        {
            Until(() => Current is T, "page " + typeof(T).Name);
            return (T)Current;
        }

        /// <summary>Waits for the oldest dialog, answers it, and gives back what it showed, as the platform prints it.</summary>
        public static string Answer(string answer)
        {
            Until(() => Host.Platform.Dialogs.Count > 0, "a dialog");
            string shown = Host.Platform.Describe(Host.Platform.Dialogs[0]);
            Host.Platform.Answer(answer);
            return shown;
        }

        /// <summary>An element by its x:Name: from the name scope, or else (a page built in code) the field that holds it.</summary>
        public static T Named<T>(Element owner, string name) where T : Element
        {
            return (T)Find(owner, name) ?? throw new ArgumentException("No element " + name + " on " + owner.GetType().Name);
        }

        static object Find(Element owner, string name)
        {
            return Host.Platform.Run(() =>
            {
                object found = null;
                try { found = owner.FindByName(name); } catch (InvalidOperationException) { } // no name scope
                return found ?? owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(owner);
            });
        }

        /// <summary>Taps the current page's element of that name, or else its button with that text.</summary>
        public static void Tap(string nameOrText)
        {
            Tap(Host.Platform.Run(() => (VisualElement)Find(Current, nameOrText) ?? Current.Descendants().OfType<Button>().Single(b => b.Text == nameOrText)));
        }

        /// <summary>Taps a button, an image button or a view with a tap gesture; refuses a disabled one.</summary>
        public static void Tap(VisualElement element)
        {
            Host.Platform.Run(() =>
            {
                if (!element.IsEnabled) throw new InvalidOperationException(element.StyleId + " is disabled");
                if (element is Button button) button.SendClicked();
                else if (element is ImageButton image) image.SendClicked();
                else ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped((View)element);
            });
        }

        /// <summary>Types into an entry of the current page; completed: then presses its return key (Completed).</summary>
        public static void Type(string entry, string text, bool completed = false) => Type(Named<Entry>(Current, entry), text, completed);

        public static void Type(Entry entry, string text, bool completed = false)
        {
            Host.Platform.Run(() =>
            {
                entry.Text = text;
                if (completed) entry.SendCompleted();
            });
        }

        public static void Check(string radio) => Host.Platform.Run(() => Named<RadioButton>(Current, radio).IsChecked = true);

        /// <summary>A label's or an entry's text on the current page.</summary>
        public static string Text(string name)
        {
            return Host.Platform.Run(() =>
            {
                Element element = Named<Element>(Current, name);
                return element is Label label ? label.Text : ((InputView)element).Text;
            });
        }

        public static bool Enabled(string name) => Host.Platform.Run(() => Named<VisualElement>(Current, name).IsEnabled);

        /// <summary>Taps row ROW of a list of the current page.</summary>
        public static void TapRow(string list, int row) => Host.Platform.Run(() => Named<ListView>(Current, list).NotifyRowTapped(row, null));

        /// <summary>The rows of a list of the current page, as their cells.</summary>
        public static ViewCell[] Rows(string list) => Host.Platform.Run(() => Named<ListView>(Current, list).TemplatedItems.Cast<ViewCell>().ToArray());

        /// <summary>The platform's back button.</summary>
        public static void Back() => Host.Platform.Run(() => Application.Current.MainPage.SendBackButtonPressed());
    }
}

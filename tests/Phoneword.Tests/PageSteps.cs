using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;

namespace Phoneword.Tests
{
    /// <summary>
    /// A user's steps on the page on screen, run on the main thread through the page's own
    /// handlers; the test thread waits (polls) for what follows.
    /// </summary>
    public static class PageSteps
    {
        /// <summary>
        /// The page's element by its x:Name, or (a page built in code) by the field that holds it.
        /// </summary>
        public static T Named<T>(Element page, string name) where T : Element
        {
            return Host.Platform.Run(() =>
            {
                object found = null;
                try { found = page.FindByName(name); } catch (InvalidOperationException) { } // no name scope
                if (found == null)
                    found = page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page);
                return (T)found ?? throw new ArgumentException("No element " + name + " on " + page.GetType().Name);
            });
        }

        /// <summary>Taps a button or image button of the current page.</summary>
        public static void Tap(string name)
        {
            Tap(Named<VisualElement>(Host.Platform.CurrentPage, name));
        }

        public static void Tap(VisualElement element)
        {
            Host.Platform.Run(() =>
            {
                if (!element.IsEnabled) throw new InvalidOperationException(element.StyleId + " is disabled");
                if (element is Button button) button.SendClicked();
                else ((ImageButton)element).SendClicked();
            });
        }

        /// <summary>Types into an entry of the current page (text, then Completed).</summary>
        public static void Type(string name, string text)
        {
            Entry entry = Named<Entry>(Host.Platform.CurrentPage, name);
            Host.Platform.Run(() =>
            {
                entry.Text = text;
                entry.SendCompleted();
            });
        }

        public static string Text(string name)
        {
            Element element = Named<Element>(Host.Platform.CurrentPage, name);
            return Host.Platform.Run(() => element is Label label ? label.Text : ((Entry)element).Text);
        }

        /// <summary>Taps row ROW of a list of the current page.</summary>
        public static void TapRow(string list, int row)
        {
            ListView view = Named<ListView>(Host.Platform.CurrentPage, list);
            Host.Platform.Run(() => view.NotifyRowTapped(row, null));
        }

        /// <summary>The rows of a list of the current page, as their cells.</summary>
        public static ViewCell[] Rows(string list)
        {
            ListView view = Named<ListView>(Host.Platform.CurrentPage, list);
            return Host.Platform.Run(() => view.TemplatedItems.Cast<ViewCell>().ToArray());
        }

        /// <summary>The platform's back button.</summary>
        public static void Back()
        {
            Host.Platform.Run(() => Application.Current.MainPage.SendBackButtonPressed());
        }

        /// <summary>Waits until the page on screen is a T.</summary>
        public static T OnPage<T>(double seconds = 5) where T : Page
        {
            Until(() => Host.Platform.CurrentPage is T, seconds, "page " + typeof(T).Name);
            return (T)Host.Platform.CurrentPage;
        }

        /// <summary>Waits for the oldest dialog, checks its text, and answers it.</summary>
        public static void Answer(string expected, string answer, double seconds = 5)
        {
            Until(() => Host.Platform.Dialogs.Count > 0, seconds, "a dialog");
            string shown = Host.Platform.Describe(Host.Platform.Dialogs[0]);
            if (!shown.Contains(expected)) throw new Exception("Dialog was: " + shown);
            Host.Platform.Answer(answer);
        }

        /// <summary>Polls the condition (on the main thread) until it holds or the time is up.</summary>
        public static void Until(Func<bool> condition, double seconds, string what)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!Host.Platform.Run(condition))
            {
                if (DateTime.Now > deadline) throw new TimeoutException("waited " + seconds + " s for " + what);
                Thread.Sleep(100);
            }
        }
    }
}

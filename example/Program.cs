// The start: a console host doing the Android head's part (MainActivity: Forms.Init, LoadApplication(new App()),
// pause/resume), which can't be built here. It shows the page on screen as text and takes what a finger would do,
// one command a line, from stdin.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Launchpad.GALVADOR;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.Host
{
    /// <summary>
    /// Drives the app from stdin. Each line is a command run against the visible page, and after
    /// each accepted command the main loop runs a while and the page is printed as text.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The reader thread fills this queue and the main thread drains it, so waiting on stdin
        /// never stops the main loop.
        /// </summary>
        static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public static void Main(string[] args)
        {
            // DoNotVerify gives the path even when the folder is missing, and the folder is then
            // created so document storage has somewhere to write.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
            // The first argument, if given, is the API base address, otherwise the local default
            // is used. It is stored before App is built, so start-up code can already read it.
            Preferences.Set("ApiBaseAddress", args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            // The order matters: install the loop, build and start the app, let it run, then print
            // the first screen.
            MainLoop.Install();
            var app = new App();
            app.SendStart();
            Settle();
            Show();
            // At end of input a quit is queued, so a piped script ends the program after its last
            // line.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true }.Start();

            while (true)
            {
                string line = null;
                // The main loop keeps running while waiting, so timers and async continuations go
                // on between commands. TryTake sets line once a line arrives.
                MainLoop.RunUntil(() => lines.TryTake(out line), TimeSpan.FromDays(1));
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without an echo, so scripts
                // can carry comments.
                if (line == "" || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    return;
                try
                {
                    // Only a known command is followed by settling and a fresh screen. An
                    // exception prints its message, and the loop goes on with the next line.
                    if (Run(line))
                    {
                        Settle();
                        Show();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
        }

        // Lets the work a command started run on the main thread until it rests a moment.
        static void Settle()
        {
            // The condition only checks the clock, so the loop runs about 700 ms whatever the app
            // is doing; slower work needs a wait command.
            var deadline = DateTime.UtcNow.AddMilliseconds(700);
            MainLoop.RunUntil(() => DateTime.UtcNow > deadline, TimeSpan.FromSeconds(3));
        }

        static bool Run(string line)
        {
            // The command is the first word, and two splits the rest once more into a target and a
            // value. For example, "type Email a b" gives the target Email and the value "a b".
            var parts = line.Split(' ', 2);
            string rest = parts.Length > 1 ? parts[1] : "";
            string[] two = rest.Split(' ', 2);
            Page page = Application.Current.VisiblePage;
            switch (parts[0])
            {
                case "show": return true;
                case "type":
                    var input = Find(two[0]);
                    // A target that is neither an Entry nor an Editor fails the cast, and Main
                    // prints the error.
                    if (input is Entry entry) entry.Text = two.Length > 1 ? two[1] : "";
                    else ((Editor)input).Text = two.Length > 1 ? two[1] : "";
                    return true;
                case "tap": Tap(rest); return true;
                // The index is parsed, so a target without a number after it throws, and Main
                // prints the error.
                case "swipe": ((SfListView)Find(two[0])).SwipeItem(int.Parse(two[1]), 200); return true;
                case "pick":
                    var picker = Find(two[0]);
                    // Picks by the item's text. Text that isn't in the list gives an IndexOf of
                    // -1, which leaves nothing selected. Dates take the form yyyy-MM-dd, and times
                    // anything TimeSpan.Parse accepts, such as 14:30.
                    if (picker is Picker p) p.SelectedIndex = p.Items.IndexOf(two[1]);
                    else if (picker is DatePicker d) d.Date = DateTime.ParseExact(two[1], "yyyy-MM-dd", null);
                    else ((TimePicker)picker).Time = TimeSpan.Parse(two[1]);
                    return true;
                case "go": Shell.Current.GoToTitle(rest); return true;
                case "pull": ((SfPullToRefresh)Find(rest)).Pull(); return true;
                // Answers the first open alert with the given button text. With no alert open,
                // First throws.
                case "answer": Alert.Open.First().Answer(rest); return true;
                case "wait":
                    // Rebuilds the screen text at each check and waits up to 20 seconds for it to
                    // contain rest. A timeout is printed, but the screen is still shown.
                    if (!MainLoop.RunUntil(() => Screen().Contains(rest), TimeSpan.FromSeconds(20)))
                        Console.WriteLine("error: timed out waiting for " + rest);
                    return true;
                case "back": Application.Current.SendBackButtonPressed(); return true;
                case "sleep": Application.Current.SendSleep(); return true;
                case "resume": Application.Current.SendResume(); return true;
                case "offline": Connectivity.NetworkAccess = NetworkAccess.None; return true;
                case "online": Connectivity.NetworkAccess = NetworkAccess.Internet; return true;
            }
            // An unknown command returns false, so Main shows no new screen.
            Console.WriteLine("error: unknown command " + parts[0]);
            return false;
        }

        // A view named in the page (its x:Name field), or else the first visible view showing that text.
        static object Find(string name, bool required = true)
        {
            Page page = Application.Current.VisiblePage;
            // Looks first for a field of that name on the page's type or a base type, which covers
            // x:Name fields. A field holding null is passed over.
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null && field.GetValue(page) != null)
                    return field.GetValue(page);
            }
            // Next comes the first visible view, in depth-first order, whose text matches exactly,
            // then a toolbar item. With required set to false, null is returned instead of an
            // exception.
            return Walk(page).FirstOrDefault(e => Text(e) == name) ?? page.ToolbarItems.FirstOrDefault(t => t.Text == name)
                ?? (required ? throw new InvalidOperationException("nothing named " + name) : (object)null);
        }

        static void Tap(string what)
        {
            string[] two = what.Split(' ');
            // "tap list 3" taps item 3 of the list named list. Find isn't required here, so an
            // unmatched first word falls through to a lookup of the whole text.
            if (two.Length == 2 && int.TryParse(two[1], out int index) && Find(two[0], false) is SfListView list)
            {
                list.TapItem(index);
                return;
            }
            object target;
            // A name found nowhere on the page is taken as a title to go to, so tap also opens
            // Shell pages.
            try { target = Find(what); }
            catch (InvalidOperationException)
            {
                Shell.Current.GoToTitle(what);
                return;
            }
            switch (target)
            {
                case Button button: button.SendClicked(); return;
                case MenuItem item: item.Activate(); return;
                case CheckBox box: box.IsChecked = !box.IsChecked; return;
                // A null state counts as off, so a tap turns the box or switch on.
                case SfCheckBox sfBox: sfBox.IsChecked = !(sfBox.IsChecked ?? false); return;
                case SfSwitch sw: sw.IsOn = !(sw.IsOn ?? false); return;
                case SfChip chip: chip.SendClicked(); return;
            }
            // Any other view is tapped through the first TapGestureRecognizer on it or on its
            // nearest parent that has one, such as a Label inside a tappable frame.
            for (var view = target as View; view != null; view = view.Parent as View)
            {
                var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped(view);
                    return;
                }
            }
            throw new InvalidOperationException(what + " can't be tapped");
        }

        static IEnumerable<Element> Walk(Element element)
        {
            foreach (var child in element.LogicalChildren)
            {
                // An invisible element is skipped together with all of its children.
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var inner in Walk(child))
                    yield return inner;
            }
        }

        static string Text(Element e)
        {
            switch (e)
            {
                case Label label: return label.Text;
                case Button button: return button.Text;
                case SfChip chip: return chip.Text;
                case SfCheckBox box: return box.Text;
                case Image image: return image.Source?.ToString();
                default: return null;
            }
        }

        static string Screen()
        {
            var page = Application.Current.VisiblePage;
            var text = new List<string> { "== " + page.Title + " ==" };
            foreach (var item in page.ToolbarItems)
                text.Add("[toolbar " + item.Text + (item.IsEnabled ? "" : " (disabled)") + "]");
            // On a tabbed page only the selected tab is printed, while the toolbar comes from the
            // outer page.
            var current = (page as TabbedPage)?.CurrentPage ?? page;
            foreach (var e in Walk(current))
            {
                string line = e switch
                {
                    Label l => string.IsNullOrEmpty(l.Text) ? null : l.Text,
                    Entry en => "[entry " + Name(en) + ": " + (en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text) + "]" + (en.IsEnabled ? "" : " (disabled)"),
                    Editor ed => "[editor " + Name(ed) + ": " + ed.Text + "]" + (ed.IsEnabled ? "" : " (disabled)"),
                    Button b => "[button " + b.Text + "]" + (b.IsEnabled ? "" : " (disabled)"),
                    CheckBox c => "[" + (c.IsChecked ? "x" : " ") + "] " + Name(c),
                    SfCheckBox c => "[" + (c.IsChecked == true ? "x" : " ") + "] " + c.Text,
                    SfSwitch s => "[switch " + Name(s) + (s.IsOn == true ? " on" : " off") + "]",
                    SfChip chip => "[chip " + chip.Text + (((SfChipGroup)chip.Parent).SelectedItems?.Contains(chip) == true ? " (selected)" : "") + "]",
                    Picker p => "[picker " + Name(p) + ": " + (p.SelectedIndex < 0 ? "" : p.Items[p.SelectedIndex]) + "]",
                    DatePicker d => "[date " + Name(d) + ": " + d.Date.ToString("yyyy-MM-dd") + "]",
                    TimePicker t => "[time " + Name(t) + ": " + t.Time.ToString(@"hh\:mm") + "]",
                    SfPdfViewer pdf => pdf.IsDocumentLoaded ? "[PDF loaded: " + pdf.PageCount + " pages]" : "[PDF: none]",
                    SfListView list => "[list " + Name(list) + ": " + list.DataSource.DisplayItems.Count + " items]",
                    _ => null
                };
                // Empty labels and views of other types add no line.
                if (line != null)
                    text.Add(line);
            }
            foreach (var alert in Alert.Open)
                text.Add("!! " + alert.Title + ": " + alert.Message + " [" + string.Join("|", alert.Buttons) + "]");
            return string.Join(Environment.NewLine, text);
        }

        static string Name(Element e)
        {
            var page = Application.Current.VisiblePage;
            // Only fields declared between the page's own type and Page are searched. A view held
            // in no such field gets an empty name.
            for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (ReferenceEquals(field.GetValue(page), e))
                        return field.Name;
            return "";
        }

        static void Show() => Console.WriteLine(Screen());
    }
}

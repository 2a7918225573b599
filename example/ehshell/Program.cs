// Stands in for Windows Media Center, the program that loads the disc-writer add-in. It does the
// host's part and no more: creates and initializes the add-in, then reads the user's commands, one
// a line, from standard input, makes the calls Media Center makes for them and prints the add-in's
// answers. See the README for the commands.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;
using Welrano.MCE.PlugIn;

namespace ehshell
{
    static class Program
    {
        /// <summary>
        /// The single add-in instance for the whole session; every command reads or sets its
        /// properties, and each call Media Center would make goes to it.
        /// </summary>
        static readonly WelranoDiscWriter Writer = new WelranoDiscWriter();
        /// <summary>
        /// Mirrors the host's list: an item enters it right after Writer.ItemAdded and leaves right
        /// after Writer.ItemRemoved, so the list given to Launch and Repeat matches what the add-in
        /// was told.
        /// </summary>
        static readonly ListMakerList List = new ListMakerList();
        /// <summary>
        /// Starts signaled, so "wait" returns at once when nothing has been started; burn, again
        /// and erase reset it, and OnCompletion sets it.
        /// </summary>
        static readonly ManualResetEvent Done = new ManualResetEvent(true);

        static void Main()
        {
            // The entry point is initialized before the writer and uninitialized after it, the
            // reverse order, when input ends.
            WelranoExtensibilityEntryPointInfo entryPoint = new WelranoExtensibilityEntryPointInfo();
            entryPoint.Initialize(new Hashtable(), new Hashtable());
            Writer.Initialize(new Hashtable(), new Hashtable());
            Console.WriteLine("Page title: " + (Writer.BrandInfo.PageTitle ?? "(Media Center's own)"));
            string line;
            // Input ends at end of stream or at "quit", with surrounding spaces ignored.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // At most two parts, so the argument keeps its spaces: "add My Song.wav 30" gives
                // "add" and "My Song.wav 30". An empty line gives the single word "", which
                // reaches the default case and prints the command list.
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                // Answer catches the exception, so a failing command prints it and the loop goes
                // on to the next line.
                Answer(() => Run(words[0], words.Length > 1 ? words[1].Trim() : ""));
            }
            Writer.Uninitialize();
            entryPoint.Uninitialize();
        }

        // Media Center shows an add-in's exceptions as dialogs; here they are printed.
        static void Answer(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }

        static void Show(string name, Func<object> read)
        {
            Answer(() =>
            {
                // Each property is read inside its own Answer, so one that throws prints its
                // exception and the ones after it still print.
                object value = read();
                IEnumerable values = value as IEnumerable;
                // A string is itself IEnumerable, so it is tested first and printed whole; other
                // collections, such as the ArrayList of drives, are joined with commas; null
                // prints nothing after the colon.
                Console.WriteLine(name + ": " + (value is string || values == null ? value : string.Join(",", values.Cast<object>())));
            });
        }

        static void Run(string command, string argument)
        {
            switch (command)
            {
                case "drives":
                    Show("CanProceed", () => Writer.CanProceed);
                    Show("AvailableDrives", () => Writer.AvailableDrives);
                    Show("InUseDriveLetter", () => Writer.InUseDriveLetter);
                    Show("SupportedFormat", () => Writer.SupportedFormat);
                    Show("IsBlank", () => Writer.IsBlank);
                    Show("IsErasable", () => Writer.IsErasable);
                    Show("IsInvalid", () => Writer.IsInvalid);
                    Show("IsDiscViable", () => Writer.IsDiscViable);
                    break;
                case "format":
                    // Enum.Parse takes a name such as "DataCD", a comma-separated set of names or
                    // a number; an unknown name throws before the setter runs, so Answer prints
                    // the error and the property reads below are skipped.
                    Writer.SelectedFormat = (DiscFormat)Enum.Parse(typeof(DiscFormat), argument);
                    Show("SelectedFormat", () => Writer.SelectedFormat);
                    Show("ByteCapacity", () => Writer.ByteCapacity);
                    Show("ItemCapacity", () => Writer.ItemCapacity);
                    Show("TimeCapacity", () => Writer.TimeCapacity);
                    Show("PreferredStatusFormat", () => Writer.PreferredStatusFormat);
                    Show("StatusIsRemaining", () => Writer.StatusIsRemaining);
                    Show("StatusAsPercentage", () => Writer.StatusAsPercentage);
                    Show("SupportedMediaTypes", () => Writer.SupportedMediaTypes);
                    Show("OrderIsImportant", () => Writer.OrderIsImportant);
                    Show("SupportsFitToDisc", () => Writer.SupportsFitToDisc);
                    break;
                case "fit":
                    // Any argument other than exactly "on" turns fitting off.
                    Writer.FitToDisc = argument == "on";
                    Show("FitToDisc", () => Writer.FitToDisc);
                    break;
                case "drive":
                    Writer.SelectedDrive = argument;
                    break;
                case "add":
                    Add(argument);
                    break;
                case "remove":
                    // Resolved the same way as in Add, so the same argument finds the same item;
                    // an absolute argument is kept as it is.
                    string path = Path.Combine(Environment.CurrentDirectory, argument);
                    // Folder items have no Filename, so they match on their last path segment
                    // instead. LastOrDefault removes the most recent of several equal entries.
                    ListMakerItem item = List.Items.LastOrDefault(i => i.Filename == path || (i.Filename == null && i.Name == Path.GetFileName(path)));
                    if (item == null)
                    {
                        Console.WriteLine("not in the list: " + argument);
                        break;
                    }
                    // The add-in is told before the list changes, as on adding.
                    Writer.ItemRemoved(item);
                    List.Items.Remove(item);
                    ShowUsage();
                    break;
                case "clear":
                    Writer.RemoveAllItems();
                    List.Items.Clear();
                    ShowUsage();
                    break;
                case "burn":
                    List.ListTitle = argument;
                    // Reset comes before the call, so a completion reported during Launch itself
                    // is not undone afterwards.
                    Done.Reset();
                    Writer.Launch(List, OnProgress, OnCompletion);
                    break;
                case "again":
                    Done.Reset();
                    Writer.Repeat(List, OnProgress, OnCompletion);
                    break;
                case "cancel":
                    Writer.Cancel();
                    Show("ProgressPercentage", () => Writer.ProgressPercentage);
                    break;
                case "erase":
                    Done.Reset();
                    // Erase's boolean result prints as "Erase: True" or "Erase: False"; completion
                    // still arrives through OnCompletion.
                    Show("Erase", () => Writer.Erase(OnCompletion));
                    break;
                case "wait":
                    // Blocks reading input until OnCompletion signals the operation that is
                    // running.
                    Done.WaitOne();
                    break;
                default:
                    Console.WriteLine("commands: drives, format NAME, fit on|off, drive LETTER, add PATH [SECONDS], remove PATH, clear, burn TITLE, again, cancel, erase, wait, quit");
                    break;
            }
        }

        // add PATH [SECONDS]: a file, or a folder whose files are its children
        static void Add(string argument)
        {
            string[] words = argument.Split(' ');
            double seconds = 0;
            string path = argument;
            // Only a last word that parses as a number counts as seconds: "song.wav 30" gives path
            // "song.wav" and 30 seconds, while "My Song.wav" stays whole. A failed parse leaves
            // seconds at 0.
            if (words.Length > 1 && double.TryParse(words.Last(), out seconds))
            {
                path = argument.Substring(0, argument.LastIndexOf(' '));
            }
            path = Path.Combine(Environment.CurrentDirectory, path);
            ListMakerItem item;
            if (Directory.Exists(path))
            {
                // A folder becomes one Data item whose children are the files directly in it,
                // sorted by path; subfolders are not read, and the seconds argument does not apply
                // to a folder.
                item = new ListMakerItem { Name = Path.GetFileName(path), Title = Path.GetFileName(path), MediaType = MediaType.Data };
                foreach (string file in Directory.GetFiles(path).OrderBy(f => f))
                {
                    // Children carry no duration.
                    item.ChildItems.Add(FileItem(file, 0));
                }
            }
            else
            {
                item = FileItem(path, seconds);
            }
            Writer.ItemAdded(item);
            List.Items.Add(item);
            ShowUsage();
        }

        static ListMakerItem FileItem(string path, double seconds)
        {
            FileInfo file = new FileInfo(path);
            // A missing file still makes an item, with size 0, since FileInfo.Length would throw
            // for it; MediaType is left Unknown.
            return new ListMakerItem
            {
                Filename = path,
                Name = file.Name,
                Title = Path.GetFileNameWithoutExtension(path),
                ByteSize = file.Exists ? file.Length : 0,
                Duration = TimeSpan.FromSeconds(seconds)
            };
        }

        static void ShowUsage()
        {
            // Printed after every change to the list, so the add-in's running totals can be
            // checked against what was added.
            Show("ByteUsed", () => Writer.ByteUsed);
            Show("TimeUsed", () => Writer.TimeUsed);
            Show("ItemUsed", () => Writer.ItemUsed);
        }

        static void OnProgress(object sender, ProgressChangedEventArgs e)
        {
            Console.WriteLine("progress: " + e.ProgressPercentage);
        }

        static void OnCompletion(object sender, CompletionEventArgs e)
        {
            // Done is set after the message is printed, so a pending "wait" returns only once the
            // result is on screen.
            Console.WriteLine(e.Exception == null ? "completed" : "failed: " + e.Exception.GetType().Name + ": " + e.Exception.Message);
            Done.Set();
        }
    }
}

// The phone host's program (no phone here): starts the app as the phone would and lets a user, or a script on
// standard input, use it one command a line; after each command it prints the screen.
using System;
using System.Globalization;

namespace RenneDex.AndroidHost
{
    public static class Program
    {
        private const string Help = @"commands (one a line):
  tap <text>                   tap the button, tab, list item or tappable text that reads it (all its tap recognizers)
  tap <text> #<n>              tap the n-th of those that read it (two buttons with the same text)
  tap #<n>                     tap the n-th picture, shape or switch without text (numbered on the screen)
  tap outside                  tap beside the open popup (it closes if it lets the background close it)
  type <field> = <text>        type into the entry with that placeholder or after that label (blanks kept)
  pick <field> = <option>      choose an option of a picker, a date (yyyy-MM-dd) or a time (HH:mm)
  pick <field> = <number>      set a slider after that label to the number
  answer <button>              answer the open alert, action sheet or prompt
  back                         the back button (closes the keyboard first)
  open <uri>                   follow a link to the app (deep link)
  wait <minutes>               let time pass: timers, jobs and due alarms run
  reboot                       restart the phone (a new process of the app, boot broadcast)
  home                         go to the home screen: the app goes to the background
  launch                       tap the app's icon: it comes back, is restored after kill, or starts
  kill                         Android ends the app's process in the background (launch restores it)
  network on|off               turn the phone's network on or off
  permissions deny|grant       how the user answers the app's next permission requests (default grant)
  accelerometer <x> <y> <z>    a reading of the phone's accelerometer, in g
  shake                        shake the phone (a jolt the accelerometer reads)
  display <scale> [high-contrast]  the phone's font scale and text contrast, for the app's next start
  push <uri>                   open a push message with that link (as Braze does)
  notification [id]            tap a posted notification
  screen                       let the app settle (it runs on between commands) and print the screen again
  quit                         end (so does the end of input)
the screen: [buttons], <fields>, list group headers, (colours the app sets from its data), picture <file or shape colour>
  [, facing left|right] [on <frame colour>] or (not tappable), a board's cells in screen order ""at row <r>, column <c>"",
  ""~ lit for a moment:"" pictures that flashed or showed in a board's cell while it settled (Simon's order, a card turned up)";

        public static int Main(string[] args)
        {
            var deepLink = args.Length > 0 ? args[0] : null;
            // A deep link, if one is given, comes from the first command-line argument here. On a
            // phone it would arrive with the app's launch intent instead.
            var session = PhoneSession.Start(deepLink: deepLink);
            Console.WriteLine($"API stand-in on {PhoneSession.Server.BaseAddress}; data folder {Environment.GetEnvironmentVariable(Android.App.Application.DataFolderSetting) ?? "(default)"}");
            Console.WriteLine(Help);
            Console.WriteLine(session.Screen());
            // Standard input is read on its own thread: the main loop runs on while the user makes up the next command.
            var input = new System.Collections.Concurrent.BlockingCollection<string>();
            new System.Threading.Thread(() =>
            {
                string typed;
                while ((typed = Console.ReadLine()) != null)
                {
                    input.Add(typed);
                }
                input.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!input.IsCompleted)
            {
                // The app gets time to run only while no command is waiting, in steps of up to 20
                // ms. On a phone, the app runs on at the same time as the user acts.
                if (!input.TryTake(out var line, 20))
                {
                    session.RunOn();
                    continue;
                }
                // Blanks at the end stay: they are part of what is typed.
                line = line.TrimStart();
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine($"> {line}");
                var space = line.IndexOf(' ');
                var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                var typed = space < 0 ? "" : line.Substring(space + 1);
                var rest = typed.Trim();
                var (field, value) = Split(rest);
                try
                {
                    switch (command)
                    {
                        case "tap" when rest == "outside": session.TapOutside(); break;
                        case "tap": session.Tap(rest); break;
                        case "type": session.Type(field, Typed(typed)); break;
                        case "pick": session.Pick(field, value); break;
                        case "answer": session.Answer(rest); break;
                        case "back": session.Back(); break;
                        case "open": session.OpenLink(rest); break;
                        case "wait": session.Wait(TimeSpan.FromMinutes(double.Parse(rest, CultureInfo.InvariantCulture))); break;
                        case "reboot": session.Reboot(); break;
                        case "home": session.Home(); break;
                        case "launch": session.TapAppIcon(); break;
                        case "kill": session.EndProcess(); break;
                        case "network": session.Network(rest); break;
                        case "permissions": session.Permissions(rest); break;
                        case "accelerometer": session.Accelerometer(rest); break;
                        // A shake is one fixed accelerometer reading here. A real phone's sensor
                        // reports a stream of changing readings while it is shaken.
                        case "shake": session.Accelerometer("2.5 2.5 1"); break;
                        case "display": session.Display(rest); break;
                        case "push": session.PushLink(rest); break;
                        case "notification": session.TapNotification(rest.Length == 0 ? (int?)null : int.Parse(rest)); break;
                        case "screen": session.Settle(); break;
                        case "quit": return 0;
                        default: Console.WriteLine(Help); continue;
                    }
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException)
                {
                    Console.WriteLine($"?? {e.Message}");
                }
                Console.WriteLine(session.Screen());
            }
            return 0;
        }

        private static (string, string) Split(string rest)
        {
            var equals = rest.IndexOf('=');
            return equals < 0 ? (rest, "") : (rest.Substring(0, equals).Trim(), rest.Substring(equals + 1).Trim());
        }

        // What follows "= " as it was typed, blanks included.
        private static string Typed(string rest)
        {
            var equals = rest.IndexOf('=');
            var text = equals < 0 ? "" : rest.Substring(equals + 1);
            return text.StartsWith(" ") ? text.Substring(1) : text;
        }
    }
}

// The start: plays the phone's part for FenreRa. It starts the app on the Android stand-in, prints
// the screen, then reads one command a line from standard input and prints the screen after each.
//   dotnet run --project stubs/Device -- [--data DIR]
// Commands: type ID TEXT | tap ID [POSITION] | tap ID GROUP CHILD | scroll ID | dialog BUTTON-OR-ITEM | back |
//           pick PATH | push KEY=VALUE ... (a VALUE with spaces in double quotes) | notification N | screen
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Device
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var data = Path.Combine(Path.GetTempPath(), "fenrera-device");
            var at = Array.IndexOf(args, "--data");
            if (at >= 0 && at + 1 < args.Length)
            {
                data = args[at + 1];
            }

            var phone = new Phone(data);
            Console.WriteLine(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                var rest = line.Trim().Substring(words[0].Length).Trim();
                try
                {
                    Console.WriteLine(words[0] switch
                    {
                        "type" when words.Length > 1 => phone.Type(words[1], rest.Substring(words[1].Length).Trim()),
                        "tap" when words.Length > 1 => phone.Tap(words[1], words.Skip(2).Select(int.Parse).ToArray()),
                        "scroll" when words.Length > 1 => phone.Scroll(words[1]),
                        "dialog" => phone.Dialog(rest),
                        "back" => phone.Back(),
                        "pick" => phone.Pick(rest),
                        "push" => phone.Push(Regex.Matches(rest, "(\\S+?)=(\"[^\"]*\"|\\S*)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'))),
                        "notification" when words.Length > 1 => phone.Notification(int.Parse(words[1])),
                        "screen" => phone.Screen(),
                        _ => "? unknown command: " + line,
                    });
                }
                catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is ArgumentException)
                {
                    Console.WriteLine("? " + e.Message);
                }
            }
        }
    }
}

// The host's part of starting the app (Android's launcher): loads the Android head, boots the device and passes it one command per line of standard input.
using System;
using System.Reflection;
using HuntTagDevice;

namespace HuntTagHost
{
    public static class Program
    {
        public static int Main()
        {
            // The screen goes to standard output; the app's and the device's logs go to standard error.
            var screen = Console.Out;
            Console.SetOut(Console.Error);

            Phone.Boot(Assembly.Load("GARLEREX.HuntTag.Droid"));
            screen.Write(Commands.WaitForStart(TimeSpan.FromSeconds(60)));
            screen.Flush();

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                screen.WriteLine("> " + line.Trim());
                screen.Write(Commands.Run(line));
                screen.Flush();
            }

            Commands.Quit();
            return 0;
        }
    }
}

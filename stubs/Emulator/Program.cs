// Stand-in for the phone: a console that starts the paid app, reads the player's commands from standard input and
// prints the screen after each. Usage: --music FOLDER [--playing] [--light]
using System;
using WindowsPhone;

namespace Emulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int music = Array.IndexOf(args, "--music");
            if (music < 0 || music + 1 >= args.Length)
            {
                Console.Error.WriteLine("Usage: Emulator --music FOLDER [--playing] [--light]");
                return 2;
            }
            var device = new Device(args[music + 1], Console.Out, Array.IndexOf(args, "--playing") >= 0, Array.IndexOf(args, "--light") >= 0);
            device.Start(() => new Name_My_Tune_Paid.App());
            device.Run(Console.In);
            return device.Crash == null ? 0 : 1;
        }
    }
}

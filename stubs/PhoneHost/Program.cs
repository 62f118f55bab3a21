// The start: runs the app on the stand-in phone as the phone does when its tile is tapped, and hands
// the phone its input.
using System;
using System.IO;
using IPFinder;
using Stubs;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            Run(Console.In);
        }

        public static void Run(TextReader input)
        {
            Device.Run(input, () =>
            {
                App app = new App();
                Device.Launch();
                app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            });
        }
    }
}

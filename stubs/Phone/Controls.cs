// Stand-in for Silverlight's elements on the phone: each shows itself on the device's screen as a
// line of text, collapsed ones not at all.
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK }

    public enum MessageBoxResult { OK }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class FrameworkElement
    {
        public string Name { get; set; }

        public Visibility Visibility { get; set; }

        public double Height { get; set; }

        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();

        public object FindName(string name)
        {
            return Tree(false).FirstOrDefault(e => e.Name == name);
        }

        /// <summary>
        /// This element and all below it; when shown only, none that is collapsed or inside one.
        /// </summary>
        internal IEnumerable<FrameworkElement> Tree(bool shown)
        {
            if (shown && Visibility == Visibility.Collapsed)
                return Enumerable.Empty<FrameworkElement>();
            return Children.SelectMany(c => c.Tree(shown)).Prepend(this);
        }

        internal virtual string Screen => null;
    }

    public static class MessageBox
    {
        /// <summary>
        /// Prints the box and returns OK at once in this stub, while on the phone the call blocks
        /// until the user dismisses the box.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Device.Out.WriteLine("message box: " + caption + ": " + messageBoxText + " [OK]");
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Controls
{
    public class Grid : FrameworkElement
    {
    }

    public class StackPanel : FrameworkElement
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";

        public double FontSize { get; set; }

        internal override string Screen => Text;
    }

    public class ListBox : FrameworkElement
    {
        public List<object> Items { get; } = new List<object>();

        internal override string Screen => string.Join("\n", Items);
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }

        public event EventHandler<RoutedEventArgs> Click;

        internal override string Screen => "[" + Content + "]";

        internal void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }
}

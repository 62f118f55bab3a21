// Stand-in for Silverlight's Application on the phone: the app object, its lifetime objects, and the
// loader that builds a view from the XAML embedded in the app's assembly.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public object RootVisual { get; set; }

        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        internal void OnUnhandledException()
        {
            UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs());
        }

        /// <summary>
        /// Builds the view named by the URI on the component: its attributes set properties or wire
        /// events to the component's own methods, its elements become children or fill a property
        /// element such as Application.ApplicationLifetimeObjects.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (Stream view = component.GetType().Assembly.GetManifestResourceStream(resourceLocator.OriginalString.TrimStart('/')))
            {
                Fill(component, XElement.Load(view), component);
            }
        }

        static void Fill(object target, XElement element, object component)
        {
            Type type = target.GetType();

            foreach (XAttribute attribute in element.Attributes())
            {
                EventInfo ev = type.GetEvent(attribute.Name.LocalName);
                PropertyInfo property = type.GetProperty(attribute.Name.LocalName);

                if (ev != null)
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, attribute.Value));
                else if (property != null && !attribute.IsNamespaceDeclaration)
                    property.SetValue(target, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, attribute.Value)
                        : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }

            foreach (XElement child in element.Elements())
            {
                string[] name = child.Name.LocalName.Split('.');

                if (name.Length == 2)
                {
                    foreach (XElement item in child.Elements())
                        ((IList)type.GetProperty(name[1]).GetValue(target)).Add(Create(item, component));
                }
                else
                {
                    ((FrameworkElement)target).Children.Add((FrameworkElement)Create(child, component));
                }
            }
        }

        static object Create(XElement element, object component)
        {
            string ns = element.Name.NamespaceName;
            string clrNamespace = ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls";
            object created = Activator.CreateInstance(typeof(Application).Assembly.GetType(clrNamespace + "." + element.Name.LocalName, true));
            Fill(created, element, component);
            return created;
        }
    }

    /// <summary>
    /// Carries no exception and no Handled flag in this stub, unlike Silverlight's class, which has
    /// ExceptionObject and Handled.
    /// </summary>
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        /// <summary>
        /// Only stored in this stub, while on the phone setting it shows the frame rate counters.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

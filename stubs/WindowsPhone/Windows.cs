// Stand-in for System.Windows of the phone SDK: the element tree, Application, MessageBox and their event types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        OK,
        Cancel
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            Callback = propertyChangedCallback;
        }

        internal object DefaultValue { get; private set; }
        internal PropertyChangedCallback Callback { get; private set; }
    }

    public class DependencyProperty
    {
        private PropertyMetadata mMetadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name, property type and owner type are ignored; only the metadata is kept.
            return new DependencyProperty { mMetadata = typeMetadata };
        }

        internal PropertyMetadata Metadata
        {
            get { return mMetadata; }
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> mValues = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return mValues.TryGetValue(dp, out value) ? value : dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            mValues[dp] = value;
            if (!Equals(old, value) && dp.Metadata.Callback != null)
            {
                // The arguments carry only the new value, whereas Silverlight's also give OldValue
                // and Property.
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs(value));
            }
        }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// A finger's tap, as the host gives it: down, up, then Tap.
        /// </summary>
        internal virtual void OnTap()
        {
            if (MouseLeftButtonDown != null)
            {
                MouseLeftButtonDown(this, new MouseButtonEventArgs());
            }
            if (MouseLeftButtonUp != null)
            {
                MouseLeftButtonUp(this, new MouseButtonEventArgs());
            }
            if (Tap != null)
            {
                Tap(this, new GestureEventArgs());
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private object mDataContext;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public object Tag { get; set; }

        public double ActualWidth
        {
            // There is no layout pass, so this is the set Width or 0 when it is unset, not the
            // rendered size that Silverlight reports.
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        /// <summary>
        /// Inherited down the tree, as in Silverlight.
        /// </summary>
        public object DataContext
        {
            get { return mDataContext ?? (ParentElement != null ? ParentElement.DataContext : null); }
            set { mDataContext = value; }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        internal FrameworkElement ParentElement { get; set; }
        internal bool IsLoaded { get; private set; }

        internal virtual IEnumerable<UIElement> LogicalChildren
        {
            get { return new UIElement[0]; }
        }

        /// <summary>
        /// The XAML loader puts a child element here: the content property of each element type.
        /// </summary>
        internal virtual void AddChild(object child)
        {
            throw new InvalidOperationException(GetType().Name + " takes no child element");
        }

        internal void Adopt(UIElement child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null)
            {
                element.ParentElement = this;
                element.SetLoaded(IsLoaded);
            }
        }

        internal void Release(UIElement child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null && element.ParentElement == this)
            {
                element.ParentElement = null;
                element.SetLoaded(false);
            }
        }

        /// <summary>
        /// A single child is replaced: the old one leaves the tree, the new one joins it.
        /// </summary>
        internal void Replace(UIElement old, UIElement child)
        {
            if (old != null)
            {
                Release(old);
            }
            if (child != null)
            {
                Adopt(child);
            }
        }

        internal void SetLoaded(bool loaded)
        {
            if (IsLoaded == loaded)
            {
                return;
            }
            IsLoaded = loaded;
            RoutedEventHandler handler = loaded ? Loaded : Unloaded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
            foreach (UIElement child in new List<UIElement>(LogicalChildren))
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null && element.ParentElement == this)
                {
                    element.SetLoaded(IsLoaded);
                }
            }
        }

        public object FindName(string name)
        {
            if (Name == name)
            {
                return this;
            }
            foreach (UIElement child in LogicalChildren)
            {
                FrameworkElement element = child as FrameworkElement;
                object found = element != null ? element.FindName(name) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        /// <summary>
        /// Never raised here, since this class has no method that raises it, whereas on the phone
        /// exceptions that escape the app's code reach it.
        /// </summary>
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// A relative Uri names a content file of the app: here a file beside the app's assembly.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string dir = Current != null ? Path.GetDirectoryName(Current.GetType().Assembly.Location) : AppContext.BaseDirectory;
            string path = Path.Combine(dir, uriResource.OriginalString.TrimStart('/'));
            if (!File.Exists(path))
            {
                return null;
            }
            return new StreamResourceInfo(new MemoryStream(File.ReadAllBytes(path)));
        }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Prints the box and reads the user's answer, ok or cancel, from standard input.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox [" + caption + "] " + messageBoxText + (button == MessageBoxButton.OKCancel ? " (ok/cancel)" : " (ok)"));
            string answer = Console.In.ReadLine();
            // With OK only, any answer gives OK; with OKCancel, anything but "ok", including the
            // end of input, gives Cancel.
            if (button == MessageBoxButton.OKCancel && !"ok".Equals((answer ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return MessageBoxResult.Cancel;
            }
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        /// <summary>
        /// Setting this shows nothing here, whereas on the phone it turns on the frame rate
        /// counters on screen.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        internal StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            // Always false here, whereas the real property is true while the code runs inside a
            // design tool.
            get { return false; }
        }
    }
}

namespace System.Windows.Documents
{
    internal class NamespaceMarker
    {
    }
}

namespace System.Windows.Ink
{
    internal class NamespaceMarker
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal class NamespaceMarker
    {
    }
}

// Stand-in for the phone SDK's XAML reader: builds the element tree of an embedded .xaml at run time.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows" };

        /// <summary>
        /// Reads "/Assembly;component/path.xaml", or "/path.xaml" of the given assembly.
        /// </summary>
        internal static XDocument Read(Uri uri, Assembly assembly, out Assembly owner)
        {
            string path = uri.OriginalString.TrimStart('/');
            int split = path.IndexOf(";component/", StringComparison.Ordinal);
            owner = assembly;
            if (split >= 0)
            {
                owner = Assembly.Load(path.Substring(0, split));
                path = path.Substring(split + ";component/".Length);
            }
            using (Stream stream = owner.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No XAML at " + uri);
                }
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// The x:Class that a XAML file declares.
        /// </summary>
        internal static Type ClassOf(Uri uri, Assembly assembly)
        {
            Assembly owner;
            XDocument doc = Read(uri, assembly, out owner);
            return owner.GetType((string)doc.Root.Attribute(X + "Class"), true);
        }

        internal static void Load(object component, Uri uri)
        {
            Assembly owner;
            XDocument doc = Read(uri, component.GetType().Assembly, out owner);
            Apply(component, doc.Root, component);
        }

        private static void Apply(object target, XElement element, object component)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                }
                else if (attribute.Name.Namespace == XNamespace.None && !attribute.Name.LocalName.Contains("."))
                {
                    // This stub skips attributes whose names contain a dot, such as attached
                    // properties like Grid.Row. The platform's XAML parser sets them.
                    SetMember(target, attribute.Name.LocalName, attribute.Value, component);
                }
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains("."))
                {
                    IList list = (IList)target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1)).GetValue(target, null);
                    foreach (XElement item in child.Elements())
                    {
                        list.Add(Create(item, component));
                    }
                }
                else
                {
                    ((FrameworkElement)target).AddChild(Create(child, component));
                }
            }
        }

        private static object Create(XElement element, object component)
        {
            object created = Activator.CreateInstance(TypeOf(element.Name, component));
            Apply(created, element, component);
            return created;
        }

        private static Type TypeOf(XName name, object component)
        {
            string ns = name.NamespaceName;
            if (ns == Presentation)
            {
                foreach (string candidate in PresentationNamespaces)
                {
                    Type type = typeof(XamlLoader).Assembly.GetType(candidate + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
                throw new InvalidOperationException("Unknown element " + name.LocalName);
            }
            // clr-namespace:NS;assembly=ASM, or clr-namespace:NS for the component's own assembly
            string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
            Assembly assembly = parts.Length > 1 ? Assembly.Load(parts[1].Substring("assembly=".Length)) : component.GetType().Assembly;
            return assembly.GetType(parts[0] + "." + name.LocalName, true);
        }

        /// <summary>
        /// An event is wired to the component's method of that name; a property the stand-in has is
        /// set; any other attribute (layout, colour) is passed over.
        /// </summary>
        private static void SetMember(object target, string name, string value, object component)
        {
            EventInfo ev = target.GetType().GetEvent(name);
            if (ev != null)
            {
                MethodInfo method = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, method));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null || property.GetSetMethod() == null)
            {
                return;
            }
            // This stub handles only the exact text {Binding}, and only on an ItemsControl. The
            // platform parses any markup extension in braces, such as {StaticResource}.
            if (value == "{Binding}")
            {
                ((Controls.ItemsControl)target).BindsToDataContext = true;
                return;
            }
            if (property.PropertyType == typeof(string) || property.PropertyType == typeof(object))
            {
                property.SetValue(target, value, null);
                return;
            }
            object converted;
            try
            {
                converted = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                // This stub leaves the property unset when the converter cannot read the value.
                // The platform's parser throws a XamlParseException instead.
                return;
            }
            property.SetValue(target, converted, null);
        }
    }
}

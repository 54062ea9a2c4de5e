// Stand-in for the phone's XAML loader (Application.LoadComponent): it builds the elements of an embedded .xaml
// onto the object given, hooks its handlers and fills its name scope.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationNamespaces =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation" };

        /// <summary>Reads "/Assembly;component/File.xaml", with or without a query, from the assembly's resources.</summary>
        static XElement Read(Uri source)
        {
            string path = source.OriginalString.Split('?')[0];
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component < 0) throw new XamlParseException("Not a pack URI: " + source);
            string assemblyName = path.Substring(0, component).TrimStart('/');
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
            try
            {
                assembly = assembly ?? Assembly.Load(new AssemblyName(assemblyName));
            }
            catch (IOException) { }
            Stream stream = assembly?.GetManifestResourceStream(path.Substring(component + ";component/".Length));
            if (stream == null) throw new XamlParseException("No markup at " + source);
            using (stream) return XDocument.Load(stream).Root;
        }

        internal static Type ClassOf(Uri source)
        {
            string name = (string)Read(source).Attribute(X + "Class");
            return FindType(name) ?? throw new XamlParseException("No class " + name + " for " + source);
        }

        internal static void Load(object component, Uri source)
        {
            Fill(component, Read(source), component, new Dictionary<string, object>());
        }

        static Type FindType(string fullName)
        {
            return new[] { typeof(Application).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies())
                .Select(assembly => assembly.GetType(fullName)).FirstOrDefault(type => type != null);
        }

        /// <summary>The presentation namespace names the stand-in's types; a clr-namespace names its own (assembly= is ignored).</summary>
        static Type TypeOf(XName name)
        {
            string space = name.NamespaceName;
            IEnumerable<string> namespaces = space == Presentation.NamespaceName ? PresentationNamespaces
                : space.StartsWith("clr-namespace:") ? new[] { space.Substring("clr-namespace:".Length).Split(';')[0] }
                : new string[0];
            return namespaces.Select(n => FindType(n + "." + name.LocalName)).FirstOrDefault(type => type != null);
        }

        static object Create(XElement element, object root, Dictionary<string, object> scope)
        {
            Type type = TypeOf(element.Name) ?? throw new XamlParseException("Unknown element " + element.Name);
            object created = Activator.CreateInstance(type);
            Fill(created, element, root, scope);
            return created;
        }

        static void Fill(object target, XElement element, object root, Dictionary<string, object> scope)
        {
            if (target is DependencyObject dependencyObject) dependencyObject.NameScope = scope;
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.Name == X + "Name")
                {
                    scope[attribute.Value] = target;
                    if (target is FrameworkElement named) named.Name = attribute.Value;
                }
                else if (!attribute.IsNamespaceDeclaration && attribute.Name.Namespace != X)
                {
                    SetAttribute(target, attribute, root);
                }
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Create(child, root, scope));
                    continue;
                }
                // A property element: its items go into the collection or dictionary that the property holds.
                object collection = target.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1)).GetValue(target);
                foreach (XElement item in child.Elements())
                {
                    object value = Create(item, root, scope);
                    if (collection is ResourceDictionary resources)
                        resources[(string)item.Attribute(X + "Key") ?? (string)item.Attribute(X + "Name")] = value;
                    else
                        ((IList)collection).Add(value);
                }
            }
        }

        static void SetAttribute(object target, XAttribute attribute, object root)
        {
            string name = attribute.Name.LocalName;
            int dot = name.IndexOf('.');
            if (dot >= 0)
            {
                // Owner.Property calls the owner's static SetProperty where the stand-in has one.
                XNamespace space = attribute.Name.Namespace == XNamespace.None ? Presentation : attribute.Name.Namespace;
                MethodInfo setter = TypeOf(space + name.Substring(0, dot))?.GetMethod("Set" + name.Substring(dot + 1));
                if (setter != null)
                    setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType, target, root) });
                return;
            }
            EventInfo handled = target.GetType().GetEvent(name);
            if (handled != null)
            {
                MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new XamlParseException(root.GetType().Name + " has no handler " + attribute.Value);
                handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, root, handler));
                return;
            }
            // An attribute that the stand-in has no property for (fonts, styles, orientation) is skipped.
            PropertyInfo property = target.GetType().GetProperty(name);
            // Silverlight's parser raises a XamlParseException for an attribute that names no
            // member of the type, where this stub skips it.
            if (property != null && property.CanWrite)
                property.SetValue(target, Convert(attribute.Value, property.PropertyType, target, root));
        }

        static object Convert(string value, Type type, object target, object root)
        {
            if (value.StartsWith("{StaticResource "))
            {
                string key = value.Substring("{StaticResource ".Length).TrimEnd('}').Trim();
                // Only the element's own dictionary, the root's and the application's are
                // searched; XAML also searches the dictionaries of the elements between the
                // element and the root.
                foreach (ResourceDictionary resources in new[] { (target as FrameworkElement)?.Resources, (root as FrameworkElement)?.Resources, Application.Current.Resources })
                {
                    if (resources != null && resources.ContainsKey(key)) return resources[key];
                }
                throw new XamlParseException("No resource " + key);
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(object) || type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(Thickness))
            {
                double[] sides = value.Split(',').Select(side => double.Parse(side, CultureInfo.InvariantCulture)).ToArray();
                // Only one value or four comma-separated values are read here; XAML also accepts
                // two values, one for left and right and one for top and bottom.
                return sides.Length == 1 ? new Thickness(sides[0], sides[0], sides[0], sides[0]) : new Thickness(sides[0], sides[1], sides[2], sides[3]);
            }
            if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(value, CultureInfo.InvariantCulture));
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static void AddContent(object target, object content)
        {
            // Content goes only into a Panel, a ContentControl or a Storyboard here; XAML places
            // it through whatever content property a type declares.
            if (target is Panel panel) panel.Children.Add((UIElement)content);
            else if (target is ContentControl control) control.Content = content;
            else if (target is Storyboard storyboard) storyboard.Children.Add((Timeline)content);
            else throw new XamlParseException(target.GetType().Name + " holds no content");
        }
    }
}

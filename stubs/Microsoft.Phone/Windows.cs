// Stand-in for the phone's Silverlight runtime (System.Windows): the application object, the
// UI thread, dependency properties with data binding, and the loading of a class's .xaml by
// InitializeComponent. Only what the app and the phone stand-in use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml.Linq;
using Portable.Xaml;
using Portable.Xaml.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Data")]

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>
        /// Always false in this stub. In Silverlight it is true while the code runs inside a design
        /// tool.
        /// </summary>
        public static bool IsInDesignTool => false;
    }
}

namespace System.Windows
{
    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // Property elements such as <Application.Resources> under a derived root reach these.
        public static ResourceDictionary GetResources(Application application) => application.Resources;

        public static IList GetApplicationLifetimeObjects(Application application) => application.ApplicationLifetimeObjects;

        protected void InitializeComponent() => XamlLoader.LoadComponent(this);

        /// <summary>Raises UnhandledException on the current application; true when a handler marked it handled.</summary>
        internal static bool RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            Current?.UnhandledException?.Invoke(Current, args);
            return args.Handled;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public sealed class DependencyProperty
    {
        internal DependencyProperty(string name, object defaultValue = null)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        internal string Name { get; }
        internal object DefaultValue { get; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp) => _values.TryGetValue(dp, out var value) ? value : dp.DefaultValue;

        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            _values[dp] = value;
            if (!Equals(old, value)) OnValueChanged(dp, old, value);
        }

        internal virtual void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
        }
    }

    public class UIElement : DependencyObject
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// An element with a data context that its children inherit, resources, a Loaded event and the
    /// bindings set on its properties.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        private static readonly DependencyProperty DataContextProperty = new DependencyProperty("DataContext");
        private readonly List<FrameworkElement> _children = new List<FrameworkElement>();
        private readonly Dictionary<string, BindingExpression> _bindings = new Dictionary<string, BindingExpression>();

        public object DataContext
        {
            // In this stub, setting null on the element still falls through to the parent's data
            // context. In Silverlight, a locally set null value takes precedence over the
            // inherited one.
            get => GetValue(DataContextProperty) ?? Parent?.DataContext;
            set => SetValue(DataContextProperty, value);
        }

        public FrameworkElement Parent { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;

        protected void InitializeComponent() => XamlLoader.LoadComponent(this);

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());

        internal void AddChild(object child)
        {
            if (child is FrameworkElement element)
            {
                element.Parent = this;
                _children.Add(element);
                element.RefreshBindings();
            }
        }

        internal void RemoveChild(object child)
        {
            if (child is FrameworkElement element && _children.Remove(element)) element.Parent = null;
        }

        internal void SetBinding(PropertyInfo property, Binding binding)
        {
            var expression = new BindingExpression(this, property, binding);
            _bindings[property.Name] = expression;
            expression.Refresh();
        }

        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (_bindings.TryGetValue(dp.Name, out var binding)) binding.UpdateSource(newValue);
            if (dp == DataContextProperty) RefreshBindings();
        }

        private void RefreshBindings()
        {
            foreach (var binding in _bindings.Values.ToList()) binding.Refresh();
            foreach (var child in _children.ToList()) child.RefreshBindings();
        }
    }

    /// <summary>A template whose content stays as XAML nodes until LoadContent makes a new copy of it.</summary>
    [ContentProperty("Template")]
    public class DataTemplate
    {
        [XamlDeferLoad(typeof(TemplateContentLoader), typeof(object))]
        public XamlNodeList Template { get; set; }

        public object LoadContent()
        {
            var writer = new XamlObjectWriter(XamlLoader.Context);
            XamlServices.Transform(Template.GetReader(), writer);
            return writer.Result;
        }
    }

    internal class TemplateContentLoader : XamlDeferringLoader
    {
        public override object Load(XamlReader xamlReader, IServiceProvider serviceProvider)
        {
            var nodes = new XamlNodeList(xamlReader.SchemaContext);
            XamlServices.Transform(xamlReader, nodes.Writer);
            return nodes;
        }

        public override XamlReader Save(object value, IServiceProvider serviceProvider) => ((XamlNodeList)value).GetReader();
    }

    /// <summary>{StaticResource Key}: the root element's resources first, then the application's.</summary>
    public class StaticResourceExtension : MarkupExtension
    {
        public StaticResourceExtension(object resourceKey)
        {
            ResourceKey = resourceKey;
        }

        [ConstructorArgument("resourceKey")]
        public object ResourceKey { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var root = (serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject as FrameworkElement;
            // This stub searches only the root object's resources and then the application's.
            // Silverlight also looks in the resources of the elements that enclose the one being
            // set.
            if (root != null && root.Resources.TryGetValue(ResourceKey, out var local)) return local;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(ResourceKey, out var value)) return value;
            throw new XamlObjectWriterException("Cannot find resource named '" + ResourceKey + "'.");
        }
    }

    /// <summary>What the phone SDK's build generates as InitializeComponent: loads the .xaml embedded for a class onto it.</summary>
    internal static class XamlLoader
    {
        internal static readonly XamlSchemaContext Context = new XamlSchemaContext();

        internal static void LoadComponent(object component)
        {
            var type = component.GetType();
            // This stub finds the .xaml as a manifest resource named after the class's short name.
            // The code the phone SDK generates instead passes Application.LoadComponent a
            // component URI that holds the file's path.
            using (var reader = OpenXaml(type.Assembly, type.Name + ".xaml"))
            {
                var xamlReader = new XamlXmlReader(reader, Context, new XamlXmlReaderSettings { LocalAssembly = type.Assembly });
                XamlServices.Transform(xamlReader, new XamlObjectWriter(Context, new XamlObjectWriterSettings { RootObjectInstance = component }));
            }
        }

        /// <summary>Creates the class that a .xaml names in x:Class, as navigating to a page's .xaml does.</summary>
        internal static object CreateComponent(Assembly assembly, string xamlName)
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            using (var reader = OpenXaml(assembly, xamlName))
            {
                var className = (string)XDocument.Load(reader).Root.Attribute(x + "Class");
                return Activator.CreateInstance(assembly.GetType(className, true));
            }
        }

        private static TextReader OpenXaml(Assembly assembly, string xamlName)
        {
            var stream = assembly.GetManifestResourceStream(xamlName)
                         ?? throw new InvalidOperationException(xamlName + " is not in " + assembly.GetName().Name + ".");
            return new StreamReader(stream);
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }

    public enum BindingMode
    {
        /// <summary>
        /// This stub's BindingMode has no OneTime member, unlike Silverlight's.
        /// </summary>
        OneWay,
        TwoWay
    }

    /// <summary>{Binding Path}: reads Path of Source, or of the element's data context, and follows its changes.</summary>
    public class Binding : MarkupExtension
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = path;
        }

        [ConstructorArgument("path")]
        public string Path { get; set; }

        public object Source { get; set; }

        public BindingMode Mode { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            if (target?.TargetObject is FrameworkElement element && target.TargetProperty is PropertyInfo property)
            {
                element.SetBinding(property, this);
                return property.GetValue(element);
            }
            return this;
        }
    }

    internal class BindingExpression
    {
        private readonly FrameworkElement _target;
        private readonly PropertyInfo _property;
        private readonly Binding _binding;
        private object _source;
        private bool _updating;

        public BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        private bool WholeSource => string.IsNullOrEmpty(_binding.Path) || _binding.Path == ".";

        /// <summary>
        /// This stub looks up the path as a single property name, so a dotted path such as A.B
        /// finds nothing and the target keeps its value. Silverlight's property paths walk each
        /// step of the path.
        /// </summary>
        private PropertyInfo SourceProperty => WholeSource ? null : _source?.GetType().GetProperty(_binding.Path);

        /// <summary>Finds the source again (its data context may have changed) and copies its value to the target.</summary>
        public void Refresh()
        {
            var source = _binding.Source ?? _target.DataContext;
            if (!ReferenceEquals(source, _source))
            {
                if (_source is System.ComponentModel.INotifyPropertyChanged old) old.PropertyChanged -= OnSourceChanged;
                _source = source;
                if (_source is System.ComponentModel.INotifyPropertyChanged now) now.PropertyChanged += OnSourceChanged;
            }
            UpdateTarget();
        }

        private void OnSourceChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!_updating && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _binding.Path)) UpdateTarget();
        }

        private void UpdateTarget()
        {
            if (_source == null || (!WholeSource && SourceProperty == null)) return;
            var value = WholeSource ? _source : SourceProperty.GetValue(_source);
            if (_property.PropertyType == typeof(string)) value = value?.ToString();
            _updating = true;
            try { _property.SetValue(_target, value); }
            finally { _updating = false; }
        }

        /// <summary>Two-way bindings copy a changed target value back to the source.</summary>
        public void UpdateSource(object value)
        {
            var property = SourceProperty;
            if (_updating || _binding.Mode != BindingMode.TwoWay || property == null) return;
            _updating = true;
            try { property.SetValue(_source, value); }
            finally { _updating = false; }
        }
    }
}

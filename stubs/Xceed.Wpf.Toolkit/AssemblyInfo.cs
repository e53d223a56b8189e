// Replacement for the toolkit's assembly attributes: maps the toolkit's XAML namespace to Xceed.Wpf.Toolkit.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

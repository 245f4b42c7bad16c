// Stand-in for Xceed's Extended.Wpf.Toolkit (not served here): only the MaskedTextBox that the plug-in's XAML names.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A text box that takes a mask, as the toolkit's does; the mask is kept for the XAML that sets it.</summary>
    public class MaskedTextBox : TextBox
    {
        public string Mask { get; set; }
    }
}

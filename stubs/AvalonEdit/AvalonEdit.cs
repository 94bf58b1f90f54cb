// Stand-in for AvalonEdit, which the package registry here does not serve: TextEditor is a plain
// read/write WPF TextBox that keeps the loaded highlighting definition but draws no colours,
// and HighlightingLoader reads the name of an .xshd file's definition.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        class Definition : IHighlightingDefinition
        {
            public string Name { get; set; }
        }

        /// <summary>
        ///     Reads the SyntaxDefinition element of an .xshd file
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager manager)
        {
            reader.MoveToContent();
            if (reader.LocalName != "SyntaxDefinition") throw new XmlException("Not an .xshd file: " + reader.LocalName);
            return new Definition { Name = reader.GetAttribute("name") };
        }
    }
}

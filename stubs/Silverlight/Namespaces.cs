// Stand-in for the Silverlight runtime: namespaces that the project's files name in using directives, each with one of its types.
namespace System.Windows.Ink
{
    public sealed class StrokeCollection { }
}

namespace System.Windows.Documents
{
    public abstract class Inline : DependencyObject { }
}

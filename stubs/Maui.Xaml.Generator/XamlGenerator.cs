// Stand-in for MAUI's XAML compiler (placeholder, filled in by the XAML generator work).
using Microsoft.CodeAnalysis;

namespace Maui.Xaml.Generator
{
    [Generator]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
        }
    }
}

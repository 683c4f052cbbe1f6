// Stand-in for Microsoft.Maui.Controls.Xaml's attributes that code-behind files carry (no XAML is compiled at run time).
namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>
    /// Only Compile exists here, whereas Microsoft.Maui.Controls.Xaml also defines Skip.
    /// </summary>
    public enum XamlCompilationOptions { Compile }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; } = xamlCompilationOptions;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlFilePathAttribute(string filePath = "") : Attribute
    {
        public string FilePath { get; } = filePath;
    }
}

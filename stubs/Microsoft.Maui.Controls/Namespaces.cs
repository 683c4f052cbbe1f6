// Stand-in for Microsoft.Maui.Controls: namespaces that are imported but hold nothing the project calls.
namespace Microsoft.Maui.Controls.Hosting { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Controls.Xaml { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Hosting { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Controls.Handlers.Items { internal static class NamespaceMarker { } }

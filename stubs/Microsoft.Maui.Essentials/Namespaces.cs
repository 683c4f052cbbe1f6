// Stand-in for Microsoft.Maui.Essentials: namespaces that MAUI's implicit global usings name.
namespace Microsoft.Maui.ApplicationModel { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.ApplicationModel.Communication { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.ApplicationModel.DataTransfer { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Authentication { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Devices { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Devices.Sensors { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Media { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Networking { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Storage { internal static class NamespaceMarker { } }
namespace Microsoft.Maui.Accessibility { internal static class NamespaceMarker { } }

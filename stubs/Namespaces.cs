// Stand-ins for maker's libraries (and Syncfusion, Microsoft.OData.Client) that the web
// server's code only imports: namespaces that hold nothing
// usable (a namespace needs a type to be seen from another assembly).

namespace CVWebServerCore { internal static class NamespaceMarker { } }
namespace CVWebServerCore.Handlers { internal static class NamespaceMarker { } }
namespace DM2CommonMsg { internal static class NamespaceMarker { } }
namespace DM2ContentIndexingMsg { internal static class NamespaceMarker { } }
namespace CVEdgeMsgStandard { internal static class NamespaceMarker { } }
namespace CVWebConstsStrandard { internal static class NamespaceMarker { } }
namespace CVAppsProvider { internal static class NamespaceMarker { } }
namespace CVAppsProvider.Packages { internal static class NamespaceMarker { } }
namespace CVEntitiesMsg { internal static class NamespaceMarker { } }
namespace CVDrPackageCppSharp { internal static class NamespaceMarker { } }
namespace CVWUSNotifier { internal static class NamespaceMarker { } }
namespace CVWebBusinessHelper { internal static class NamespaceMarker { } }
namespace CVIMWSDataContractStandard { internal static class NamespaceMarker { } }
namespace CVCryptoMgrCppSharp { internal static class NamespaceMarker { } }
namespace DM2ContentCommon { internal static class NamespaceMarker { } }
namespace IMWSDataContract { internal static class NamespaceMarker { } }
namespace com.obrotro.cv.IMWSDataContract { internal static class NamespaceMarker { } }
namespace CVWebServiceCore.Handler { internal static class NamespaceMarker { } }
namespace CVWebServiceCore.ManagedMsg { internal static class NamespaceMarker { } }
namespace ObjMsg { internal static class NamespaceMarker { } }
namespace AppMsg.Extensions { internal static class NamespaceMarker { } }
namespace Microsoft.OData.Client { internal static class NamespaceMarker { } }
namespace Syncfusion.Collections { internal static class NamespaceMarker { } }
namespace Syncfusion.FileIO { internal static class NamespaceMarker { } }

// Namespaces of the program's own that the controllers import and that hold nothing yet.

namespace GALLANIX.Web.Business { }

namespace GALLANIX.WebServer.Model.ViewModels { }

namespace GALLANIX.WebServer.Models { }

namespace GALLANIX.WebServer.Handlers.Extensions { }

namespace GALLANIX.WebServer.Util { }

namespace GALLANIX.WebServer.ModelBinders { }

namespace GALLANIX.WebServer.Model.ViewModels.Edge { }

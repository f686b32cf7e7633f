// Stand-in for the ORM runtime: the namespaces that the program imports and that hold none of the
// stand-in's types. A namespace reaches another assembly only through a type, so each has one.
namespace Telerik.OpenAccess.Data.Common { internal class Placeholder { } }
namespace Telerik.OpenAccess.Metadata.Fluent { internal class Placeholder { } }
namespace Telerik.OpenAccess.Metadata.Fluent.Advanced { internal class Placeholder { } }
namespace Telerik.OpenAccess.FluentAPI.Meta { internal class Placeholder { } }
namespace Telerik.OpenAccess.Query { internal class Placeholder { } }
namespace Telerik.OpenAccess.RT { internal class Placeholder { } }
namespace Telerik.OpenAccess.Exceptions { internal class Placeholder { } }

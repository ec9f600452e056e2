// Namespaces that only the formatters' using lines name; no type of this library lives in them.
namespace ObveLor.Core.Model.Acts.Snw { }
namespace ObveLor.Core.Model.Attributes { }
namespace ObveLor.Core.Model.Constants { }
namespace ObveLor.Core.Model.Description { }
namespace ObveLor.Core.Model.EntityLoader { }
namespace ObveLor.Core.Model.Goals { }
namespace ObveLor.Core.Model.Jobs { }
namespace ObveLor.Core.Model.Map { }
namespace ObveLor.Core.Model.Query { }
namespace ObveLor.Core.Model.ReferenceTerms { }
namespace ObveLor.Core.Model.Reflection { }
namespace ObveLor.Core.Model.Services { }
namespace ObveLor.Core.Extensions { }
namespace ObveLor.Core.Exceptions { }
namespace ObveLor.Core.Security { }
namespace ObveLor.Core.Applets.ViewModel.Json.Serializers { }

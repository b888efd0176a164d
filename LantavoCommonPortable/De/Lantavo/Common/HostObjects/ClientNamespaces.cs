// Namespaces the client files import that hold nothing the client uses: declared here so those
// using directives resolve.
namespace De.Lantavo.Common.HostObjects { }
namespace De.Lantavo.Common.Service { }
namespace De.Lantavo.Common.Service.NamedPipes { }
namespace De.Lantavo.Common.ServiceContracts { }
namespace De.Lantavo.JobDefinition { }
namespace De.Lantavo.ServiceInterface { }
namespace De.Lantavo.Common.Client { }
namespace De.Lantavo.Common.Media { }
namespace De.Lantavo.Common.ModelHelper { }
namespace De.Lantavo.Common.LantavoTransfer { }
namespace De.Lantavo.Common.Dispatcher { }
namespace De.Lantavo.Common.FileSystem.Common { }
namespace De.Lantavo.Service.InterfacePortable { }
namespace De.Lantavo.Service.Interfaces.Client { }
namespace De.Lantavo.Common.LantavoModel.Jobs.Job.Models { }

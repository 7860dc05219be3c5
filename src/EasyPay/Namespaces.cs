// Namespaces that the services import and use nothing from.
namespace ExceptionHandling { }
namespace jsLibrary { }
namespace EasyPay.DAL { }
namespace EasyPayMobile.Compute { }

// Stand-in for System.ServiceModel.Activation.ServiceRoute, which Mono's System.ServiceModel.Activation lacks.
// It is compiled into the site's assembly and routes every request under its prefix to Mono's own
// ASP.NET WCF handler (the internal System.ServiceModel.Channels.SvcHttpHandler), which hosts the service
// through the factory given to the route.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.ServiceModel;
using System.Web;
using System.Web.Routing;

namespace System.ServiceModel.Activation
{
    public class ServiceRoute : Route
    {
        public ServiceRoute(string routePrefix, ServiceHostFactoryBase serviceHostFactory, Type serviceType)
            : base(routePrefix.Length == 0 ? "{*pathInfo}" : routePrefix + "/{*pathInfo}",
                   new Handler(routePrefix, serviceHostFactory, serviceType))
        {
        }

        class Handler : IRouteHandler
        {
            readonly IHttpHandler handler;

            public Handler(string routePrefix, ServiceHostFactoryBase serviceHostFactory, Type serviceType)
            {
                // Without this, WCF opens its own listener on the site's port instead of serving ASP.NET's requests.
                typeof(ServiceHost).Assembly.GetType("System.ServiceModel.ServiceHostingEnvironmentInternal")
                    .GetProperty("InAspNet", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
                RouteFactory.Factories[serviceType.FullName] = Tuple.Create(serviceHostFactory, serviceType);
                handler = (IHttpHandler)Activator.CreateInstance(
                    typeof(ServiceHost).Assembly.GetType("System.ServiceModel.Channels.SvcHttpHandler"),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { serviceType, typeof(RouteFactory), "/" + routePrefix }, null);
            }

            public IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return handler;
            }
        }

        // SvcHttpHandler creates its factory from a type and calls CreateServiceHost(string, Uri[]) with the
        // service type's full name; this hands the call on to the factory and type given to the route.
        class RouteFactory : ServiceHostFactory
        {
            internal static readonly ConcurrentDictionary<string, Tuple<ServiceHostFactoryBase, Type>> Factories =
                new ConcurrentDictionary<string, Tuple<ServiceHostFactoryBase, Type>>();

            public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
            {
                Tuple<ServiceHostFactoryBase, Type> route = Factories[constructorString];
                return (ServiceHostBase)route.Item1.GetType().GetMethod("CreateServiceHost",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { typeof(Type), typeof(Uri[]) }, null).Invoke(route.Item1, new object[] { route.Item2, baseAddresses });
            }
        }
    }
}

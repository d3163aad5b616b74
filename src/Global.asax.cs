/*
 * Hosts a WCF REST service under ASP.NET: when the application starts, Global adds a route serving
 * Service1 through WebServiceHostFactory at the site root, and SampleItem holds an integer Id and
 * a string value.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Web;
using System.Web.Routing;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Web.Configuration;
using Newtonsoft.Json;
namespace WcfRestService
{
    public class SampleItem
    {
        private int id;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        private String stringValue;

        public String StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }

    }

    public class Global : HttpApplication
    {
        /// <summary>
        /// Runs when the application starts, so the route is in place before requests are handled.
        /// </summary>
        void Application_Start(object sender, EventArgs e)
        {
            RegisterRoutes();
        }



        void RegisterRoutes()
        {
            // The empty route prefix places the service at the application root.
            RouteTable.Routes.Add(
                new ServiceRoute("",
                    new WebServiceHostFactory(),
                    typeof(Service1)));
        }
    }

}

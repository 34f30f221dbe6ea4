/*
 * Hosts the DorveLio CRM services outside IIS. Main creates an ASP.NET application domain rooted
 * at the www folder beside the program and gets back a cross-domain proxy to a ServiceRunner
 * living in that domain. ServiceRunner.Open reads the two addresses from appSettings and opens two
 * hosts: a SOAP host over BasicHttpBinding and a JSON host over WebHttpBinding. Both hosts carry
 * HttpContextBehavior, which gives each operation call a fresh HttpContext.Current and clears it
 * afterwards. The JSON endpoint also carries QueryBehavior, whose QueryFormatter lets the normal
 * formatter deserialize first and then re-reads query-string parameters with HttpUtility.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using DorveLio.WCFService.api.crm;
using DorveLio.WCFService.CRMService;

namespace DorveLio.WCFService.Host
{
    /// <summary>
    /// 启动程序：做原来 IIS 的那部分工作。在以 www（程序旁的 Web 根目录，bin 里是程序集，web.config 是 App.config 的副本）
    /// 为物理根目录的 ASP.NET 应用程序域中承载 DorveLioCRMService（SOAP）和 CRMApi（JSON），直到进程被结束（交互运行时按回车结束）
    /// </summary>
    public static class Program
    {
        static void Main()
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www");
            // The object is created inside the new domain and reached through a proxy, which the
            // cast allows because ServiceRunner derives from MarshalByRefObject. Open therefore
            // runs in that domain and reads that domain's configuration.
            var services = (ServiceRunner)ApplicationHost.CreateApplicationHost(typeof(ServiceRunner), "/", root);
            Console.WriteLine(services.Open());
            // With redirected input, ReadLine can return at once when the stream is empty or ends,
            // so the main thread sleeps forever instead and the process runs until it is killed.
            if (Console.IsInputRedirected)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            Console.ReadLine();
        }
    }

    /// <summary>
    /// 在 ASP.NET 应用程序域里打开两个服务，地址取自 appSettings 的 CRMServiceUrl、CRMApiUrl
    /// </summary>
    public class ServiceRunner : MarshalByRefObject
    {
        /// <summary>
        /// Static fields keep both hosts referenced after Open returns, for the life of the domain.
        /// </summary>
        static ServiceHost soap, api;

        /// <summary>
        /// A null lease keeps the object alive for as long as Main's proxy exists; under the
        /// default lease the object could be disconnected after an idle period.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public string Open()
        {
            // A missing CRMServiceUrl setting gives null, and the Uri constructor then throws
            // before any host opens.
            soap = new ServiceHost(typeof(DorveLioCRMService), new Uri(ConfigurationManager.AppSettings["CRMServiceUrl"]));
            // int.MaxValue sizes and the Max reader quotas lift the default message and XML
            // limits. The empty address puts the endpoint at the base address.
            soap.AddServiceEndpoint(typeof(IDorveLioCRMService), new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max
            }, "");
            api = new ServiceHost(typeof(CRMApi), new Uri(ConfigurationManager.AppSettings["CRMApiUrl"]));
            // Streamed transfer passes the body through without buffering it whole, which is
            // needed alongside the int.MaxValue receive size.
            api.AddServiceEndpoint(typeof(ICRMApi), new WebHttpBinding
            {
                TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max
            }, "").Behaviors.Add(new QueryBehavior());
            foreach (ServiceHost host in new[] { soap, api })
            {
                // The behavior must be added before Open, because ApplyDispatchBehavior runs only
                // while a host opens.
                host.Description.Behaviors.Add(new HttpContextBehavior());
                host.Open();
            }
            // BaseAddresses[0] is the Uri given to each constructor above; the string is returned
            // across the domain boundary for Main to print.
            return "DorveLioCRMService (SOAP): " + soap.BaseAddresses[0] + Environment.NewLine + "CRMApi (JSON): " + api.BaseAddresses[0];
        }
    }

    /// <summary>
    /// 每次调用给执行线程一个 HttpContext：HostingEnvironment.MapPath（CRMApi.ImageUpload）在 Mono 下需要 HttpContext.Current
    /// </summary>
    class HttpContextBehavior : IServiceBehavior, ICallContextInitializer
    {
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher channel in host.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpoint in channel.Endpoints)
                {
                    foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                    {
                        // The one instance is shared by every operation of the host. It keeps no
                        // per-call state, so sharing it is fine.
                        operation.CallContextInitializers.Add(this);
                    }
                }
            }
        }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, System.ServiceModel.Channels.Message message)
        {
            // A worker request with empty page and query and discarded output is enough for code
            // that only needs HttpContext.Current to be non-null. Null is returned because
            // AfterInvoke needs no correlation state.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));
            return null;
        }

        public void AfterInvoke(object correlationState)
        {
            // Clearing the context stops it from staying on the thread for a later, unrelated
            // call.
            HttpContext.Current = null;
        }
    }

    /// <summary>
    /// Mono 的 UriTemplate 先把整个查询串反转义再按 '&'、'=' 切分，值里的 '='、'&'（如 Base64 的补位 '='）因此丢失；
    /// IIS 上的 WCF 逐个值解码（'+' 为空格）。这里照 IIS 的做法重读查询串里的参数值
    /// </summary>
    class QueryBehavior : WebHttpBehavior
    {
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
        {
            // The stock formatter is kept as Inner so that body, path parameters and replies are
            // still handled by WCF.
            return new QueryFormatter { Inner = base.GetRequestDispatchFormatter(operation, endpoint), Operation = operation, Converter = GetQueryStringConverter(operation) };
        }
    }

    class QueryFormatter : IDispatchMessageFormatter
    {
        public IDispatchMessageFormatter Inner;
        public OperationDescription Operation;
        public QueryStringConverter Converter;

        public void DeserializeRequest(System.ServiceModel.Channels.Message message, object[] parameters)
        {
            // Inner runs first, so parameters absent from the query string keep the values it
            // produced; the loop below only overwrites.
            Inner.DeserializeRequest(message, parameters);
            // ParseQueryString splits on '&' and on each pair's first '=' before decoding each
            // value on its own. For example, "?data=YQ==&n=a+b" gives data "YQ==" with its padding
            // intact and n "a b".
            var query = HttpUtility.ParseQueryString(message.Headers.To.Query);
            var parts = Operation.Messages[0].Body.Parts;
            // parts[i] is taken as the message part for the i-th parameter, so its Name is looked
            // up in the query and its Type drives the conversion.
            for (int i = 0; i < parameters.Length; i++)
                if (query[parts[i].Name] != null)
                    parameters[i] = Converter.ConvertStringToValue(query[parts[i].Name], parts[i].Type);
        }

        public System.ServiceModel.Channels.Message SerializeReply(MessageVersion version, object[] parameters, object result)
        {
            return Inner.SerializeReply(version, parameters, result);
        }
    }
}

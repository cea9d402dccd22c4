// Stand-in for the application server that KNmConce calls. The real server is a whole host
// program with its own business logic and database; this one only hosts the contract over
// net.tcp and computes each answer from its input, so that the library's code can run.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using KNmConceBD.ServiceReference;

namespace KNmConceServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmConceService : IKNmConceWCF
    {
        // Provider rows and params, shared by all sessions.
        private static readonly Dictionary<string, List<object>> Rows = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> ProviderParams = new Dictionary<string, object>();
        private string user;
        private object company;

        private void Log(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ") user=" + user);
        }

        private static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        private void CheckLogin()
        {
            if (string.IsNullOrEmpty(user))
            {
                throw new FaultException("La sesión no ha iniciado: falta ProgramLogin");
            }
        }

        private void CheckProvider(string providerName)
        {
            CheckLogin();
            if (string.IsNullOrEmpty(providerName))
            {
                throw new FaultException("Falta el nombre del proveedor");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta);
            CheckProvider(ProviderName);
            lock (Rows)
            {
                if (!Rows.ContainsKey(ProviderName))
                {
                    Rows[ProviderName] = new List<object>();
                }
                Rows[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, CommandText, Params);
            CheckProvider(ProviderName);
            object[] rows;
            lock (Rows)
            {
                ProviderParams[ProviderName] = Params;
                rows = Rows.ContainsKey(ProviderName) ? Rows[ProviderName].ToArray() : new object[0];
            }
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            CheckProvider(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            CheckLogin();
            lock (Rows)
            {
                return string.Join(",", Rows.Keys.Union(ProviderParams.Keys));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            CheckProvider(ProviderName);
            lock (Rows)
            {
                return ProviderParams.ContainsKey(ProviderName) ? ProviderParams[ProviderName] : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            CheckProvider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            CheckProvider(ProviderName);
            lock (Rows)
            {
                ProviderParams[ProviderName] = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            Log("ProgramLogin", name);
            pStError = "";
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(name))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            CheckLogin();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)(pStParams + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            CheckLogin();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            CheckLogin();
            string statement = Convert.ToString(pDataIN[0]);
            pStError = "";
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(statement))
            {
                pStError = "Falta la sentencia SQL";
                return 1;
            }
            pDataOUT = new object[] { statement, company };
            return 0;
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType] on synchronous operations, so each operation's serializer is
    /// built here with object[] as a known type.
    /// </summary>
    public class KnownArraysBehavior : DataContractSerializerOperationBehavior
    {
        private static readonly Type[] Known = { typeof(object[]) };

        public KnownArraysBehavior(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(Known));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(Known));
        }
    }

    /// <summary>
    /// Mono answers a FaultException with a generic fault that the client never gets, so the fault
    /// is built here from the exception's reason and tied to the request.
    /// </summary>
    public class FaultReplyBehavior : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + args[0] + "/IKNmConceWCF";
            ServiceHost host = new ServiceHost(typeof(KNmConceService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmConceWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArraysBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultReplyBehavior());
            host.Open();
            Console.WriteLine("Listening on " + address);
            Console.In.ReadToEnd();
            host.Abort();
        }
    }
}

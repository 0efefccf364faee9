// Stand-in for the application server, a whole server that can't be had here. It hosts the
// project's IAppServerService contract over net.tcp under Mono and computes every answer in
// memory from what it is sent. Start: AppServer.exe PORT USER PASSWORD
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Service : IAppServerService
    {
        public static string User, Password;
        static readonly Dictionary<string, List<object[]>> Providers = new Dictionary<string, List<object[]>>();
        bool loggedIn;
        string programCode;
        object[] company;

        void CheckLogin()
        {
            if (!loggedIn)
                throw new FaultException("The session has not logged in");
        }

        List<object[]> Rows(string providerName)
        {
            CheckLogin();
            List<object[]> rows;
            if (!Providers.TryGetValue(providerName, out rows))
                throw new FaultException("Unknown provider " + providerName);
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new List<object[]>();
                Providers[ProviderName].AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Providers)
            {
                var rows = Rows(ProviderName);
                object[] result = (Count < 0 ? rows : rows.Take(Count)).ToArray<object>();
                RecsOut = result.Length;
                return result;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Providers)
                return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Providers)
                return Rows(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            loggedIn = pDataIN.Length >= 2 && Equals(pDataIN[0], User) && Equals(pDataIN[1], Password);
            pDataOUT = loggedIn ? new object[] { User } : new object[0];
            pStError = loggedIn ? "" : "Invalid user or password";
            return loggedIn ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            programCode = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)("/programas/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            bool empty = string.IsNullOrEmpty(pDataIN[0] as string);
            pDataOUT = empty ? new object[0] : pDataIN;
            pStError = empty ? "The SQL statement is empty" : "";
            return empty ? 1 : 0;
        }
    }

    /// <summary>Mono's service side ignores [ServiceKnownType(typeof(object[]))]: this adds it.</summary>
    class ObjectArraySerializer : DataContractSerializerOperationBehavior
    {
        public ObjectArraySerializer(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            knownTypes.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, knownTypes);
        }
    }

    /// <summary>Mono sends a fault without RelatesTo, so a session client never matches it to its request.</summary>
    class FaultReply : IErrorHandler
    {
        public bool HandleError(Exception error) => true;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            Service.User = args[1];
            Service.Password = args[2];
            var host = new ServiceHost(typeof(Service));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IAppServerService");
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArraySerializer(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new FaultReply());
            Console.WriteLine("AppServer listening on port " + args[0]);
            Console.In.ReadToEnd();
            host.Close();
        }
    }
}

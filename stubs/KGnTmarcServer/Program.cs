// Plain stand-in for the application server that KGnTmarc calls, so the library can run here; it is
// not the real server rebuilt. Its answers are made from the input and the session.
namespace KGnTmarcServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Threading;
    using KGnTmarcBD.ServiceReference;

    /// <summary>
    /// Mono's WCF drops the operations' [ServiceKnownType], so object arrays inside untyped values
    /// are added to the known types here.
    /// </summary>
    public class ArreglosConocidos : DataContractSerializerOperationBehavior
    {
        public ArreglosConocidos(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new Type[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Refuses with a status and a text, never with a fault: a fault thrown under Mono breaks the
    /// session of a .NET client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KGnTmarcServicio : IKGnTmarcWCF
    {
        private static readonly Dictionary<string, object> Deltas = new Dictionary<string, object>();
        private static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();
        private string usuario;
        private string empresa;

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas " + pStCodProg + " por " + this.usuario);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Deltas)
            {
                Deltas[ProviderName] = Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Parametros)
            {
                Parametros[ProviderName] = Params;
            }
            OwnerData = CommandText;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object parametros;
            lock (Parametros)
            {
                Parametros.TryGetValue(ProviderName, out parametros);
            }
            return parametros;
        }

        public object AS_GetProviderNames()
        {
            lock (Deltas)
            {
                lock (Parametros)
                {
                    return string.Join(",", Deltas.Keys.Union(Parametros.Keys));
                }
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object delta = null;
            if (this.usuario != null)
            {
                lock (Deltas)
                {
                    Deltas.TryGetValue(ProviderName, out delta);
                }
            }
            RecsOut = delta == null ? 0 : 1;
            return delta;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.empresa = (string)pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (this.usuario == null)
            {
                pStError = "No hay un usuario autenticado en esta sesion";
                return 1;
            }
            string sql = (string)pDataIN[0];
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { sql, this.usuario, this.empresa };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = (string)pDataIN[0];
            if (string.IsNullOrEmpty(usuarioIN))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            this.usuario = usuarioIN;
            pDataOUT = new object[] { usuarioIN };
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(KGnTmarcServicio));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKGnTmarcWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/IKGnTmarcWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ArreglosConocidos(operation));
            }
            host.Open();
            Console.WriteLine("KGnTmarcServer escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

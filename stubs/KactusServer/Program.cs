// Reemplazo (stub) del servidor de aplicaciones WCF Kactus, que no se puede tener aquí: un programa
// net48 que corre bajo Mono y atiende el contrato del proyecto, IAppServerService (Reference.cs), en
// net.tcp://localhost:PUERTO/KNmPlwesWCF sobre una base SQLite en memoria. Como servidor de licencias
// siempre rechaza el ingreso. Inicio: mono KactusServer.exe [PUERTO] (8523 si no se da).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KNmPlwesBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KactusService : IAppServerService
    {
        static readonly object Bloqueo = new object();
        static readonly SqliteConnection Db = Open();
        string empresa;

        static SqliteConnection Open()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Run("CREATE TABLE PROGRAMAS (COD_PROG TEXT PRIMARY KEY, RUTA TEXT, ACTIVO INTEGER)", null, db);
            Run("CREATE TABLE RMT (EMPRESA TEXT, DATOS TEXT)", null, db);
            return db;
        }

        static SqliteCommand Command(string sql, IEnumerable<object> prms, SqliteConnection db)
        {
            SqliteCommand cmd = new SqliteCommand(sql, db);
            foreach (object p in prms ?? new object[0])
                cmd.Parameters.Add(new SqliteParameter { Value = p ?? DBNull.Value });
            return cmd;
        }

        static void Run(string sql, IEnumerable<object> prms, SqliteConnection db = null)
        {
            lock (Bloqueo)
                using (SqliteCommand cmd = Command(sql, prms, db ?? Db))
                    cmd.ExecuteNonQuery();
        }

        /// <summary>Filas del SQL, cada una un object[] (NULL como null); a lo más count filas si count >= 0.</summary>
        static List<object[]> Rows(string sql, IEnumerable<object> prms, int count = -1)
        {
            List<object[]> rows = new List<object[]>();
            lock (Bloqueo)
                using (SqliteCommand cmd = Command(sql, prms, Db))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                    while ((count < 0 || rows.Count < count) && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
            return rows;
        }

        /// <summary>El primer elemento es el SQL, los demás sus parámetros; sin SQL no hay filas.</summary>
        static object[] Request(object[] data)
        {
            string sql = data == null || data.Length == 0 ? null : data[0] as string;
            return string.IsNullOrEmpty(sql) ? new object[0] : Rows(sql, data.Skip(1)).ToArray<object>();
        }

        static string Quote(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            List<object> errors = new List<object>();
            foreach (object sql in (object[])Delta)
            {
                try
                {
                    Run((string)sql, null);
                }
                catch (SqliteException ex)
                {
                    ErrorCount++;
                    errors.Add(ex.Message);
                    if (MaxErrors != -1 && ErrorCount > MaxErrors)
                        break;
                }
            }
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> rows = Rows(CommandText, Params, Count);
            RecsOut = rows.Count;
            return rows.ToArray<object>();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Request(Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Rows("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Select(r => r[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Rows("SELECT name FROM pragma_table_info(?)", new object[] { ProviderName }).Select(r => r[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Rows("SELECT * FROM " + Quote(ProviderName) + " WHERE rowid = ?", new object[] { Row }).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Run(CommandText, Params as object[]);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "Licencia no válida: el servidor de licencias Kactus no autoriza el ingreso al programa";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Request(pDataIN);
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            string now = (string)Rows("SELECT datetime('now', 'localtime')", null)[0][0];
            return DateTime.ParseExact(now, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("UPDATE PROGRAMAS SET ACTIVO = 0 WHERE COD_PROG = ?", new object[] { pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => Rows("SELECT RUTA FROM PROGRAMAS WHERE COD_PROG = ?", new object[] { p }).Select(r => r[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Run("INSERT INTO RMT (EMPRESA, DATOS) VALUES (?, ?)", new object[] { empresa, string.Join("|", pDataIN) });
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0], CultureInfo.InvariantCulture);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Request(pDataIN);
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }
    }

    /// <summary>Mono ignora ServiceKnownType(typeof(object[])) en las operaciones: se lo da su serializador.</summary>
    class ArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ArraySerializerBehavior(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>Las respuestas de falla de Mono no llegan a un cliente .NET: ésta lleva el texto del error y RelatesTo.</summary>
    class FaultBehavior : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault content = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, content, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8523";
            ServiceHost host = new ServiceHost(typeof(KactusService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmPlwesWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ArraySerializerBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultBehavior());
            host.Open();
            Console.WriteLine("KactusServer escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

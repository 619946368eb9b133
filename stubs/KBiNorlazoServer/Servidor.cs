// Stand-in for the application server behind IKBiNorlazoWCF, which can't be had here. It answers
// each operation in its plainest form from what it receives, over one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KBiNorlazoBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBiNorlazoServer
{
    public class Servidor : ServiceHost
    {
        public readonly string Usuario;
        public readonly string Clave;
        public readonly SqliteConnection Base = new SqliteConnection("Data Source=:memory:");

        public Servidor(int puerto, string usuario, string clave) : base(typeof(Sesion))
        {
            Usuario = usuario;
            Clave = clave;
            // Mono's net.tcp listener leaves a TransactionScope on the thread that opens a host, and
            // SqliteConnection.Open reads Transaction.Current, so the database opens on a thread of its own.
            Thread hilo = new Thread(Base.Open);
            hilo.Start();
            hilo.Join();
            ServiceEndpoint ep = AddServiceEndpoint(typeof(IKBiNorlazoWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKBiNorlazoWCF");
            KnownTypesBehavior.Apply(ep.Contract);
            Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Base.Dispose();
        }

        static void Main(string[] args)
        {
            Servidor host = new Servidor(int.Parse(args[0]), args[1], args[2]);
            host.Open();
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Sesion : IKBiNorlazoWCF
    {
        private bool logueado;

        private Servidor Logueado()
        {
            if (!logueado)
                throw new FaultException("Debe ingresar con ProgramLogin antes de esta llamada");
            return (Servidor)OperationContext.Current.Host;
        }

        /// <summary>Runs sql, binding params to its ? marks in order; returns its rows.</summary>
        private object[] Consultar(string sql, object[] parametros)
        {
            Servidor host = Logueado();
            lock (host.Base)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, host.Base))
                {
                    foreach (object p in (parametros ?? new object[0]).Take(sql.Count(c => c == '?')))
                        cmd.Parameters.Add(new SqliteParameter { Value = p });
                    List<object> filas = new List<object>();
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            object[] fila = new object[r.FieldCount];
                            r.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return filas.ToArray();
                }
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Servidor host = (Servidor)OperationContext.Current.Host;
            logueado = pDataIN.Length == 2 && host.Usuario.Equals(pDataIN[0]) && host.Clave.Equals(pDataIN[1]);
            pDataOUT = logueado ? new object[] { host.Usuario } : null;
            pStError = logueado ? "" : "Usuario o clave incorrectos";
            return logueado ? 0 : 1;
        }

        public DateTime BuscarFechaServidor()
        {
            Logueado();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], null);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return Consultar("select name from sqlite_master where type = 'table'", null).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar(CommandText == "" ? "select * from \"" + ProviderName + "\"" : CommandText, Params);
            if (Count != -1)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar("insert into \"" + ProviderName + "\" values (" + string.Join(", ", fila.Select(v => "?")) + ")", fila);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Consultar("pragma table_info(\"" + ProviderName + "\")", null).Select(f => ((object[])f)[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Consultar("select * from \"" + ProviderName + "\" where rowid = ?", new object[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Logueado();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Logueado();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Logueado();
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Logueado();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Logueado();
            Console.WriteLine("AsignaEmpresa: " + string.Join(", ", pDataIN));
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Logueado();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }
    }
}

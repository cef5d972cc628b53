/*
 * Tests KGnTmarc by driving it against the KGnTmarcServer process that ServidorFixture runs. Each
 * test opens its own client, usually through Conectar, and asserts on the status, out values and
 * COMException messages a COM caller would see. Every test shares the one server process. Two of
 * them restart it, and one also suspends and resumes it, so all open sessions drop. They rely on
 * xUnit running the "Servidor" collection one test at a time.
 */
namespace KGnTmarcBD.Tests
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>
    /// Each operation through KGnTmarc as a COM client calls it, against the stand-in server.
    /// </summary>
    [Collection("Servidor")]
    public class KGnTmarcTests
    {
        /// <summary>
        /// xUnit injects this fixture, so every test in the collection uses the same server process
        /// and port.
        /// </summary>
        private readonly ServidorFixture servidor;

        public KGnTmarcTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Ignores the login status, so a client made with an empty user keeps a rejected login.
        /// The reconnection test relies on this.
        /// </summary>
        private KGnTmarc Conectar(string usuario)
        {
            KGnTmarc cliente = new KGnTmarc();
            cliente.Set_Appserver("localhost", this.servidor.Puerto);
            object salida;
            string error;
            cliente.ProgramLogin(new object[] { usuario, "clave" }, out salida, out error);
            return cliente;
        }

        [Fact]
        public void ProgramLogin_acepta_rechaza_y_sin_servidor_devuelve_cero()
        {
            KGnTmarc cliente = new KGnTmarc();
            cliente.Set_Appserver("localhost", this.servidor.Puerto);
            object salida;
            string error;
            // An empty user must give status 1 and the server's own text. The next call, on the
            // same client, then succeeds with "ana", whose name is echoed back in salida.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "", "clave" }, out salida, out error));
            Assert.Equal("Usuario o clave no validos", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, salida);
            cliente.Dispose();

            // PuertoLibre gives a port nothing listens on. Here the expected result is status 0,
            // salida 0 and a non-empty error, which is why callers must also check that salida is
            // an array.
            KGnTmarc sinServidor = new KGnTmarc();
            sinServidor.Set_Appserver("localhost", ServidorFixture.PuertoLibre());
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(0, salida);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void AsignaEmpresa_y_EjecutarSQL_llegan_a_la_sesion()
        {
            KGnTmarc cliente = this.Conectar("ana");
            cliente.AsignaEmpresa(new object[] { "Empresa1" });
            object salida;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            // The server answers with the statement, the session's user and the company, so
            // "SELECT 1", "ana", "Empresa1" shows that AsignaEmpresa reached the same session as
            // the login.
            Assert.Equal(new object[] { "SELECT 1", "ana", "Empresa1" }, salida);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);
            // A plain string where an array is expected must surface as a COMException rather than
            // a status code.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL("SELECT 1", out salida, out error));
        }

        [Fact]
        public void BuscarFechaServidor_da_el_reloj_del_servidor()
        {
            // The client and the server run on the same machine, so their clocks should agree to
            // within a minute.
            Assert.True(Math.Abs((this.Conectar("ana").BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_una_ruta_por_programa()
        {
            object salida;
            this.Conectar("ana").BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x", "A", "ana", out salida);
            // Each program becomes tipo/usuario/programa?params, so "P1" with "x", "A" and "ana"
            // gives "A/ana/P1?x".
            Assert.Equal(new object[] { "A/ana/P1?x", "A/ana/P2?x" }, salida);
        }

        [Fact]
        public void Generic_y_GenerarRMT_envian_el_arreglo_y_DBNull_como_vacio()
        {
            KGnTmarc cliente = this.Conectar("ana");
            object salida;
            Assert.Equal(2, cliente.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, salida);
            // DBNull.Value must be sent as the one-element array { "" }, so the echoed length is
            // 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void ActualizarSalidas_llega_con_el_usuario_de_la_sesion()
        {
            this.Conectar("luis").ActualizarSalidas("PROG7");
            // The fixture adds output lines from another thread, so the list is read under the
            // same lock.
            lock (this.servidor.Lineas)
            {
                Assert.Contains("ActualizarSalidas PROG7 por luis", this.servidor.Lineas);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_y_AS_GetRecords_ida_y_vuelta()
        {
            KGnTmarc cliente = this.Conectar("ana");
            int errores;
            object datosDueno = null;
            // The server returns null here, and the client is expected to hand a COM caller
            // DBNull.Value instead. The delta is then stored under the provider name, which
            // AS_GetProviderNames lists comma-separated.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("dspRegistros", new object[] { "fila", 2 }, 0, out errores, ref datosDueno));
            Assert.Equal(0, errores);
            Assert.Contains("dspRegistros", ((string)cliente.AS_GetProviderNames()).Split(','));

            int registros;
            object parametros = DBNull.Value;
            // The stored delta comes back as the record set, with one record. parametros is reset
            // to "", and the same happens at 394 when 5 is passed in.
            Assert.Equal(new object[] { "fila", 2 }, cliente.AS_GetRecords("dspRegistros", -1, out registros, 0, null, ref parametros, ref datosDueno));
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);
            parametros = 5;
            cliente.AS_GetRecords("dspRegistros", -1, out registros, 0, "SELECT 1", ref parametros, ref datosDueno);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_DataRequest_envia_DBNull_como_vacio()
        {
            KGnTmarc cliente = this.Conectar("ana");
            // DBNull.Value is expected to arrive at the server as { "" }, like Generic.
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("dsp", DBNull.Value));
            Assert.Equal(new object[] { "d", 4 }, cliente.AS_DataRequest("dsp", new object[] { "d", 4 }));
        }

        [Fact]
        public void AS_Execute_devuelve_por_referencia_y_AS_GetParams_los_guarda()
        {
            KGnTmarc cliente = this.Conectar("ana");
            object parametros = new object[] { "p", 3 };
            object datosDueno = null;
            // The server puts the command text into OwnerData and leaves Params unchanged. Both
            // must be copied back through the ref arguments, and AS_GetParams then returns the
            // stored parameters.
            cliente.AS_Execute("dspParams", "EXEC x", ref parametros, ref datosDueno);
            Assert.Equal("EXEC x", datosDueno);
            Assert.Equal(new object[] { "p", 3 }, parametros);
            Assert.Equal(new object[] { "p", 3 }, cliente.AS_GetParams("dspParams", ref datosDueno));
        }

        [Fact]
        public void AS_RowRequest_devuelve_la_fila()
        {
            object datosDueno = null;
            Assert.Equal(new object[] { "r" }, this.Conectar("ana").AS_RowRequest("dsp", new object[] { "r" }, 1, ref datosDueno));
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            KGnTmarc cliente = this.Conectar("ana");
            cliente.Dispose();
            // After Dispose, even a call that takes no arguments must fail as a COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void Tras_caer_la_sesion_reconecta_con_el_ultimo_login_o_avisa()
        {
            // The three clients log in before the restart, so all three sessions are lost when the
            // server process is replaced.
            KGnTmarc conReintento = this.Conectar("ana");
            KGnTmarc rechazado = this.Conectar("");
            KGnTmarc sinReintento = this.Conectar("ana");
            this.servidor.Reiniciar();

            object salida;
            string error;
            // The new server answers EjecutarSQL with status 1 on a session with no login. A 0
            // with "ana" in slot 1 therefore shows the client logged in again with its last
            // credentials before running the statement.
            Assert.Equal(0, conReintento.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
            Assert.Equal("ana", ((object[])salida)[1]);
            // A client whose last login was rejected is expected to report that rejection text as
            // the exception message instead of running the call.
            Assert.Equal("Usuario o clave no validos", Assert.Throws<COMException>(() => rechazado.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error)).Message);
            // The second broken call leaves the channel faulted, and Dispose aborts it.
            for (int i = 0; i < 2; i++)
            {
                // ActualizarSalidas is expected not to reconnect, and to fail with the timeout
                // text on both calls.
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => sinReintento.ActualizarSalidas("PROG1")).Message);
            }
            sinReintento.Dispose();
        }

        [Fact]
        public async Task Tras_agotar_el_tiempo_no_reenvia_EjecutarSQL_ni_AS_ApplyUpdates()
        {
            KGnTmarc sql = this.Conectar("ana");
            KGnTmarc cambios = this.Conectar("ana");
            foreach (KGnTmarc cliente in new KGnTmarc[] { sql, cambios })
            {
                ((IContextChannel)typeof(KGnTmarc).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromSeconds(1);
            }
            // The stopped server holds the requests it was sent until after each call has timed out.
            this.servidor.Senal("STOP");
            // With a one-second timeout, the two calls below fail after about two seconds. That is
            // well before the server is resumed at four seconds.
            Task reanudar = Task.Delay(TimeSpan.FromSeconds(4)).ContinueWith(t => this.servidor.Senal("CONT"));
            try
            {
                object salida;
                string error;
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "DELETE FROM x" }, out salida, out error)).Message);
                int errores;
                object datosDueno = null;
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => cambios.AS_ApplyUpdates("dsp", new object[] { "fila" }, 0, out errores, ref datosDueno)).Message);
            }
            finally
            {
                // Waiting here ensures the server has been resumed before the restart kills it.
                await reanudar;
                // Mono's server is left waiting on the timed-out sessions, so it starts afresh.
                this.servidor.Reiniciar();
            }
        }
    }
}

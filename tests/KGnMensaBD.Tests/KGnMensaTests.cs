/*
 * xUnit tests that drive KGnMensa against ServidorKGnMensa, hosted in this process over net.tcp.
 * ServidorFixture opens one host that all KGnMensaTests share, and each test gets its own
 * logged-in KGnMensa through Conectar and releases it in Dispose. The server's record store is
 * static and shared by every session, so each test writes under its own provider name or reads
 * back with a filter text only it uses. ReconexionTests runs its own host on another port and
 * closes or reopens it mid-test to check how KGnMensa reacts to a lost server: reads are retried
 * after a new login, while writes and logins report the failure. Server faults and channel
 * failures all reach the caller as COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KGnMensaBD;
using KGnMensaServer;
using Xunit;

// Mono's System.Configuration fails ("Collection was modified") when two classes open WCF hosts
// at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KGnMensaBD.Tests
{
    /// <summary>
    /// Built once for KGnMensaTests through IClassFixture, so its host stays open across that
    /// class's tests and closes after the last one.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public const string Puerto = "18523";
        /// <summary>
        /// Opening the host in the field initializer means the port is listening before any test
        /// object connects; the port is kept as a string because Set_Appserver takes one.
        /// </summary>
        private readonly ServiceHost host = ServidorKGnMensa.Abrir(int.Parse(Puerto));

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>
    /// xUnit builds a new instance per test, so every test logs in afresh and starts with ownerData
    /// null.
    /// </summary>
    public class KGnMensaTests : IClassFixture<ServidorFixture>, IDisposable
    {
        // The stand-in's host takes a limited number of open sessions, so each test releases its own.
        private readonly KGnMensa mensa = Conectar(ServidorFixture.Puerto);
        private object ownerData;

        public void Dispose()
        {
            mensa.Dispose();
        }

        // As the COM client does: Set_Appserver, then ProgramLogin.
        internal static KGnMensa Conectar(string puerto)
        {
            KGnMensa nuevo = new KGnMensa();
            nuevo.Set_Appserver("localhost", puerto);
            object datosSalida;
            string txtError;
            // Asserting here fails the test at construction if the server refuses the login.
            Assert.Equal(0, nuevo.ProgramLogin(new object[] { "ana", "clave" }, out datosSalida, out txtError));
            return nuevo;
        }

        private object Registros(string proveedor, string comando)
        {
            int recsOut;
            object parametros = DBNull.Value;
            // Count -1 and DBNull.Value Params leave comando as the only filter; the server keeps
            // records containing every filter text, so an empty comando returns them all.
            return mensa.AS_GetRecords(proveedor, -1, out recsOut, 0, comando, ref parametros, ref ownerData);
        }

        private void Aplicar(string proveedor, string delta)
        {
            int errores;
            // The server returns null, and the assert shows it reaches the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, mensa.AS_ApplyUpdates(proveedor, delta, 0, out errores, ref ownerData));
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuario_OUnoConClaveVacia()
        {
            using (KGnMensa nuevo = new KGnMensa())
            {
                nuevo.Set_Appserver("localhost", ServidorFixture.Puerto);
                object datosSalida;
                string txtError;
                Assert.Equal(0, nuevo.ProgramLogin(new object[] { "ana", "clave" }, out datosSalida, out txtError));
                // The server answers a good login with the user name as the only output item.
                Assert.Equal(new object[] { "ana" }, (object[])datosSalida);
                // A second login on the same object with an empty password gives 1 and the
                // server's message.
                Assert.Equal(1, nuevo.ProgramLogin(new object[] { "ana", "" }, out datosSalida, out txtError));
                Assert.Equal("Usuario o clave vacios", txtError);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_LuegoAS_GetRecords()
        {
            Aplicar("T2", "a1\na2");
            int recsOut;
            // Both records contain "a", so both pass the filter and come back joined by a newline.
            object parametros = new object[] { "a" };
            Assert.Equal("a1\na2", mensa.AS_GetRecords("T2", -1, out recsOut, 0, "", ref parametros, ref ownerData));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AS_GetRecords_ConvierteParamsYCommandText()
        {
            Aplicar("T3", "x1 rojo\nx2 azul\nx3 rojo");
            int recsOut;
            object parametros = "rojo";
            Assert.Equal("x1 rojo\nx3 rojo", mensa.AS_GetRecords("T3", -1, out recsOut, 0, "", ref parametros, ref ownerData));
            // The assert shows the ref Params coming back from the call as an empty string.
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            // Count 1 keeps only the first match in stored order, so RecsOut is 1 even though two
            // records match.
            Assert.Equal("x1 rojo", mensa.AS_GetRecords("T3", 1, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void AS_RowRequest_DevuelveElRegistroQueCoincide()
        {
            Aplicar("T4", "1;Ana\n2;Luis");
            // The first stored record containing the Row text is returned.
            Assert.Equal("2;Luis", mensa.AS_RowRequest("T4", "Luis", 0, ref ownerData));
        }

        [Fact]
        public void AS_Execute_BorraLosRegistrosYDevuelveCuantos()
        {
            Aplicar("T5", "b1 viejo\nb2\nb3 viejo");
            object parametros = null;
            // The server removes every record containing the command text and writes how many it
            // removed into Params: two here, leaving only b2.
            mensa.AS_Execute("T5", "viejo", ref parametros, ref ownerData);
            Assert.Equal(2, parametros);
            Assert.Equal("b2", Registros("T5", ""));
        }

        [Fact]
        public void AS_GetProviderNames_ListaLosProveedores()
        {
            Aplicar("T6", "c1");
            // Contains rather than Equal, because providers written by other tests are listed too.
            Assert.Contains("T6", ((string)mensa.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void AS_GetParams_CuentaLosRegistros()
        {
            Aplicar("T7", "d1\nd2\nd3");
            // The server answers with the provider's record count.
            Assert.Equal(3, mensa.AS_GetParams("T7", ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_UneLosDatos_YDBNullComoVacio()
        {
            Assert.Equal("a,2", mensa.AS_DataRequest("T8", new object[] { "a", 2 }));
            // Each item is turned into invariant text and joined with commas; the assert shows
            // DBNull.Value giving an empty string.
            Assert.Equal("", mensa.AS_DataRequest("T8", DBNull.Value));
        }

        [Fact]
        public void Generic_DevuelveLosDatosYSuCantidad()
        {
            object datosSalida;
            Assert.Equal(2, mensa.Generic(new object[] { "a", 2 }, out datosSalida));
            Assert.Equal(new object[] { "a", "2" }, (object[])datosSalida);
            // DBNull.Value arrives as one empty item, so the count is 1.
            Assert.Equal(1, mensa.Generic(DBNull.Value, out datosSalida));
            Assert.Equal(new object[] { "" }, (object[])datosSalida);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLosValores_OUnoSinSentencia()
        {
            object datosSalida;
            string txtError;
            // The first item is the sentence and the rest come back as text, so 5 gives "5".
            Assert.Equal(0, mensa.EjecutarSQL(new object[] { "UPDATE T SET A = ?", 5 }, out datosSalida, out txtError));
            Assert.Equal(new object[] { "5" }, (object[])datosSalida);
            // An empty sentence gives 1 and the server's message.
            Assert.Equal(1, mensa.EjecutarSQL(new object[] { "" }, out datosSalida, out txtError));
            Assert.Equal("La sentencia SQL esta vacia", txtError);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // One minute either way allows for call time, as the server runs on this machine's
            // clock.
            Assert.InRange(mensa.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalida()
        {
            mensa.ActualizarSalidas("P12");
            // The server stores the session's user, ana from Conectar, and the code under SALIDAS;
            // filtering by P12 keeps other writes out.
            Assert.Equal("ana P12", Registros("SALIDAS", "P12"));
        }

        [Fact]
        public void AsignaEmpresa_LuegoBuscarPathProgramaArreglo()
        {
            mensa.AsignaEmpresa(new object[] { "EMP13" });
            object datosSalida;
            mensa.BuscarPathProgramaArreglo(new object[] { "NOM", "LIQ" }, "", "", "ana", out datosSalida);
            // The company set by AsignaEmpresa stays in the session and prefixes each program
            // name.
            Assert.Equal(new object[] { "EMP13/NOM.exe", "EMP13/LIQ.exe" }, (object[])datosSalida);
        }

        [Fact]
        public void GenerarRMT_CuentaYGuardaBajoRMT()
        {
            Assert.Equal(2, mensa.GenerarRMT(new object[] { "r14a", "r14b" }));
            // The count is returned and each item stored under RMT; the r14 filter picks only this
            // test's items.
            Assert.Equal("r14a\nr14b", Registros("RMT", "r14"));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            using (KGnMensa nuevo = new KGnMensa())
            {
                nuevo.Set_Appserver("localhost", ServidorFixture.Puerto);
                // Without ProgramLogin the server session has no user, so its fault message
                // reaches the caller inside the COMException.
                COMException e = Assert.Throws<COMException>(() => nuevo.BuscarFechaServidor());
                Assert.Contains("llame primero a ProgramLogin", e.Message);
            }
        }

        [Fact]
        public void Dispose_LiberaElCanal()
        {
            mensa.Dispose();
            // After Dispose the channel is gone and any call fails with a COMException.
            Assert.Throws<COMException>(() => mensa.BuscarFechaServidor());
        }
    }

    /// <summary>
    /// No fixture: each test constructs its own host on a port of its own, as it closes and reopens
    /// that host.
    /// </summary>
    public class ReconexionTests : IDisposable
    {
        private const string Puerto = "18524";
        private ServiceHost host = ServidorKGnMensa.Abrir(int.Parse(Puerto));
        private object ownerData;

        public void Dispose()
        {
            host.Close();
        }

        private void Reabrir()
        {
            // Closing the host drops every open session, while the static record store lives on in
            // this process.
            host.Close();
            host = ServidorKGnMensa.Abrir(int.Parse(Puerto));
        }

        [Fact]
        public void TrasReabrirElServidor_IngresaDeNuevoYReintenta()
        {
            // Written before the reopen, so the record is still stored when the read is retried.
            KGnMensa mensa = KGnMensaTests.Conectar(Puerto);
            int errores;
            mensa.AS_ApplyUpdates("T16", "r16", 0, out errores, ref ownerData);
            Reabrir();
            int recsOut;
            object parametros = DBNull.Value;
            // The old session is gone after the reopen; the call succeeding shows KGnMensa logging
            // in again and retrying the read.
            Assert.Equal("r16", mensa.AS_GetRecords("T16", -1, out recsOut, 0, "", ref parametros, ref ownerData));
        }

        // Under Mono a closed host shows as a TimeoutException, after which the server may already
        // have done the write, so it is not sent again.
        [Fact]
        public void TrasUnTimeout_NoReenviaLasEscrituras()
        {
            KGnMensa mensa = KGnMensaTests.Conectar(Puerto);
            Reabrir();
            object datosSalida;
            string txtError;
            // EjecutarSQL is not retried after the host is reopened; the caller is told to log in
            // again.
            COMException e = Assert.Throws<COMException>(() => mensa.EjecutarSQL(new object[] { "SELECT ?", "v" }, out datosSalida, out txtError));
            Assert.Contains("ingrese nuevamente", e.Message);
            // A fresh login on the reopened host, then one more reopen to check a write the same
            // way.
            mensa = KGnMensaTests.Conectar(Puerto);
            Reabrir();
            int errores;
            e = Assert.Throws<COMException>(() => mensa.AS_ApplyUpdates("T17", "r17", 0, out errores, ref ownerData));
            Assert.Contains("ingrese nuevamente", e.Message);
        }

        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroYElError()
        {
            KGnMensa mensa = KGnMensaTests.Conectar(Puerto);
            host.Close();
            object datosSalida;
            string txtError;
            // With the host closed, login still returns 0 and reports the failure only through a
            // non-empty error text.
            Assert.Equal(0, mensa.ProgramLogin(new object[] { "ana", "clave" }, out datosSalida, out txtError));
            Assert.False(string.IsNullOrEmpty(txtError));
        }
    }
}

/*
 * Forwards COM calls to a session-based WCF service through the single channel held in com,
 * turning WCF failures into COMException so COM clients receive an error result. Set_Appserver
 * must run first to build the channel, then ProgramLogin, which records the login input that
 * InicializaServer replays. When some calls fail with a CommunicationException, and a few with a
 * TimeoutException, InicializaServer rebuilds the channel and logs in again, and the call is
 * retried once. Service faults are rethrown with their message alone; other errors get the
 * exception type name as a prefix. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmRpyecBD.ServiceReference;
using System.ServiceModel;
using Midas;

namespace KNmRpyecBD
{
    /// <summary>
    /// Exposed to COM with a dual class interface under the ProgId shown, so late-bound and
    /// early-bound clients reach the same methods. It is created with no arguments and has no
    /// channel until Set_Appserver runs.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F729D86A-10FA-481D-AF51-3A6BC6915A17")]
    [ProgId("KNmRpyecBD.KNmRpyec")]
    public class KNmRpyec : IAppServerClient, IAppServer, IDisposable
    {
        /// <summary>
        /// Created by Set_Appserver and null before that. A call made earlier dereferences null,
        /// and in most methods the COMException text then begins with
        /// System.NullReferenceException.
        /// </summary>
        IKNmRpyecWCF com;

        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can log in again with the
        /// same data after the channel is rebuilt.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Last values given to Set_Appserver, reused by InicializaServer to build a replacement
        /// channel.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Some methods report a timeout or communication failure with this fixed text in place of
        /// the exception message, prefixed by the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmRpyec()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the last address values and replays the last login input; a
        /// login result of 1 is treated as failure and raised with its error text.
        /// </summary>
        void InicializaServer()
        {
            // Calling Set_Appserver again aborts the broken channel and stores the same two values
            // back, so g_valueA and g_valueB stay unchanged.
            Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin returns 1 instead of throwing when the new channel also fails to
            // communicate or times out. That case therefore ends here as a COMException carrying
            // the WCF message from g_Txterror.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(String valueA, String valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The channel being replaced is aborted, not closed, because it may have dropped.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The contract requires sessions, so a new channel starts a new session.
            // InicializaServer follows this call with ProgramLogin to restore the login on it.
            com = new ServiceWrapper<IKNmRpyecWCF>(valueA, valueB).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object data;
            // Catch order matters: FaultException derives from CommunicationException, so it must
            // be caught first or service faults would cause a reconnect and retry instead of being
            // reported.
            try
            {
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop marshals as a null variant
                // rather than an empty one.
                if(data == null)
                    return DBNull.Value;

                return data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the session logged in again, then the same Delta is
                // sent once more.
                InicializaServer();
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (data == null)
                    return DBNull.Value;

                return data;
            }
            catch (TimeoutException)
            {
                // Unlike most methods here, a timeout also causes a reconnect and one retry.
                InicializaServer();
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (data == null)
                    return DBNull.Value;

                return data;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Null CommandText and DBNull Params are normalised before the call, because the
            // contract takes Params as object[].
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] arrParams;
            // An array in Params passes as is, and any other value becomes the single element of a
            // new array. For example, 5 becomes { 5 }, and DBNull, already turned into "", becomes
            // { "" }.
            if (Params is object[])
            {
                arrParams = (Object[])Params;
            }
            else
            {
                arrParams = new object[1] { Params };
            }

            object data;
            try
            {
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // After a successful call Params is set to an empty string, so the array the
                // service sends back through arrParams never reaches the caller.
                Params = "";

                return data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";

                return data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";

                return data;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] arrData;

            // Data must be DBNull or an object[]. The cast runs outside the try, so any other type
            // fails with InvalidCastException before the service is called.
            if (!(Data is System.DBNull))
            {
                arrData = (Object[])Data;
            }
            else
            {
                arrData = new object[1] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures reconnect and retry here; a timeout is reported with
                // the fixed Message text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                // The type name is joined straight to Message with no separator, giving
                // System.TimeoutException followed directly by the text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference through the service, so the value the service
                // sends back replaces the caller's.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never reconnects: a communication failure is rethrown with its own
                // message and a timeout with Message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code; a communication failure or timeout returns 1, the
        /// failure code, with the message in p_txtError instead of throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {   
            try
            {
                // The input is stored before the cast, so even a login that fails becomes the one
                // InicializaServer replays later.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other type fails the cast and leaves through
                // the last catch as a COMException holding only the cast message.
                Object[] arrDataIn = (Object[])p_data_in;

                Object[] arrDataOut;
                var ok = com.ProgramLogin(arrDataIn, out arrDataOut, out p_txtError);

                p_data_out = arrDataOut;
                return ok;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On these failures p_data_out holds the integer 0 instead of an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }

            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] pData;

            // A DBNull input is sent as a one-element array holding an empty string. Any other
            // value must be an object[], and this cast runs before the try.
            if (pDataIN is System.DBNull)
                pData = new object[1] { "" };
            else
                pData = (Object[])pDataIN;

            try
            {
                Object[] arrDataOut;
                var ok = com.Generic(pData, out arrDataOut);

                pDataOUT = arrDataOut;
                return ok;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects; both communication failures and timeouts are reported
                // with Message.
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // From here on the type name and the text are separated by two spaces.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                 com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {     
            try
            {
                // pArrPrograma must be an object[]. The cast is inside the try, so a failed cast
                // is reported through the last catch with its type name.
                Object[] pArrAux = (Object[])pArrPrograma;
                Object[] arrDataOut;
                com.BuscarPathProgramaArreglo(pArrAux, pStParams, pStTipUsua, pStCodUsua, out arrDataOut);

                pDataOUT = arrDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] arrPgIn = (Object[])pDataIN;
                return com.GenerarRMT(arrPgIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] arrPgIn = (Object[])pDataIN;
                com.AsignaEmpresa(arrPgIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            Object[] pDataInEj;
            Object[] pDataOutEj;
            int ok;

            try
            {
                // The out parameters are set only when the call returns normally; each catch path
                // either retries, which sets them again, or throws.
                pDataInEj = (Object[])pDataIN;
                ok = com.EjecutarSQL(pDataInEj, out pDataOutEj, out pStError);

                pDataOUT = pDataOutEj;
                return ok;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because pDataInEj, assigned inside the try, is not
                // definitely assigned in a catch block.
                pDataInEj = (Object[])pDataIN;
                ok = com.EjecutarSQL(pDataInEj, out pDataOutEj, out pStError);

                pDataOUT = pDataOutEj;
                return ok;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                pDataInEj = (Object[])pDataIN;
                ok = com.EjecutarSQL(pDataInEj, out pDataOutEj, out pStError);

                pDataOUT = pDataOutEj;
                return ok;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (this.com != null)
            {
                // Calling Close on a faulted channel throws, so a faulted channel is aborted and
                // Close is skipped. When Set_Appserver never ran, com is null and nothing is done.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                    return;
                }

                ((IClientChannel)this.com).Close();
            }
        }
    }
}

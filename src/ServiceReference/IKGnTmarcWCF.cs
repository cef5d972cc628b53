/*
 * Defines the service contract that the channel built in Set_Appserver implements, with one
 * operation for each method KGnTmarc forwards. SessionMode.Required means the binding must support
 * sessions, so each channel carries its own session and a new channel needs a new login. Each
 * operation names Action and ReplyAction values that have to match the service's, or messages are
 * not dispatched. ConfigurationName is the contract name that the client endpoint configuration
 * refers to.
 */
namespace KGnTmarcBD.ServiceReference
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKGnTmarcWCF", SessionMode=SessionMode.Required), GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IKGnTmarcWCF
    {
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/ActualizarSalidas", ReplyAction="http://kactus/IKGnTmarcWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// ServiceKnownType(object[]) lets object-typed parameters and results carry arrays through
        /// the serializer. The out and ref parameters travel back in the reply message.
        /// </summary>
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnTmarcWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKGnTmarcWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        /// <summary>
        /// Data is typed object[] here, while KGnTmarc receives an object from COM and converts it
        /// before the call.
        /// </summary>
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnTmarcWCF/AS_DataRequest", ReplyAction="http://kactus/IKGnTmarcWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        /// <summary>
        /// Params stays object here but is ref object[] in AS_GetRecords, so KGnTmarc wraps
        /// non-array parameters only for AS_GetRecords.
        /// </summary>
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnTmarcWCF/AS_Execute", ReplyAction="http://kactus/IKGnTmarcWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/AS_GetParams", ReplyAction="http://kactus/IKGnTmarcWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKGnTmarcWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/AS_GetRecords", ReplyAction="http://kactus/IKGnTmarcWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnTmarcWCF/AS_RowRequest", ReplyAction="http://kactus/IKGnTmarcWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/AsignaEmpresa", ReplyAction="http://kactus/IKGnTmarcWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKGnTmarcWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        /// <summary>
        /// pDataOUT is an out object[] filled from the reply; KGnTmarc boxes it into an object for
        /// COM.
        /// </summary>
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKGnTmarcWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnTmarcWCF/EjecutarSQL", ReplyAction="http://kactus/IKGnTmarcWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/Generic", ReplyAction="http://kactus/IKGnTmarcWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKGnTmarcWCF/GenerarRMT", ReplyAction="http://kactus/IKGnTmarcWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        /// <summary>
        /// Returns an int result and an error string; when reconnecting, KGnTmarc treats a result
        /// of 1 as a failed login.
        /// </summary>
        [OperationContract(Action="http://kactus/IKGnTmarcWCF/ProgramLogin", ReplyAction="http://kactus/IKGnTmarcWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}

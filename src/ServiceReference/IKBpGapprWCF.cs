using System;
using System.ServiceModel;

namespace KBpGapprBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKBpGapprWCF", SessionMode = SessionMode.Required)]

    public interface IKBpGapprWCF

    {
        [OperationContract(Action = "http://kactus/IKBpGapprWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKBpGapprWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/AS_GetRecords", ReplyAction = "http://kactus/IKBpGapprWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/AS_DataRequest", ReplyAction = "http://kactus/IKBpGapprWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKBpGapprWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/AS_GetParams", ReplyAction = "http://kactus/IKBpGapprWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/AS_RowRequest", ReplyAction = "http://kactus/IKBpGapprWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/AS_Execute", ReplyAction = "http://kactus/IKBpGapprWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/ProgramLogin", ReplyAction = "http://kactus/IKBpGapprWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/Generic", ReplyAction = "http://kactus/IKBpGapprWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKBpGapprWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKBpGapprWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKBpGapprWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/GenerarRMT", ReplyAction = "http://kactus/IKBpGapprWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKBpGapprWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/EjecutarSQL", ReplyAction = "http://kactus/IKBpGapprWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKBpGapprWCF/DiviPol", ReplyAction = "http://kactus/IKBpGapprWCF/DiviPolResponse"), ServiceKnownType(typeof(object[]))]
        int DiviPol(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}

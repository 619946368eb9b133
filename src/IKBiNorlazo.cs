using System;
using System.Runtime.InteropServices;

namespace KBiNorlazoBD
{
    [ComVisible(true)]
    [Guid("51A388E3-FB78-4775-8B0E-90B69D04922D")]
    public interface IKBiNorlazo
	{
		#region "Funciones Propias"
		void Set_Appserver(string servidor, string puerto);
        #endregion
        #region "Funciones NEXO"
        //Funciones de Login
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion

    }
}

namespace KBiNorlazoBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBiNorlazoWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKBiNorlazoWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiNorlazoWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiNorlazoWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);


        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiNorlazoWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiNorlazoWCF/AS_GetProviderNamesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/AS_GetParams", ReplyAction="http://kactus/IKBiNorlazoWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiNorlazoWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        /// <summary>
        /// Ejecuta la instruccion SQL contra la base de datos
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/AS_Execute", ReplyAction="http://kactus/IKBiNorlazoWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/ProgramLogin", ReplyAction="http://kactus/IKBiNorlazoWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/Generic", ReplyAction="http://kactus/IKBiNorlazoWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiNorlazoWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBiNorlazoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBiNorlazoWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/GenerarRMT", ReplyAction="http://kactus/IKBiNorlazoWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiNorlazoWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        /// <summary>
        /// Ejecuta la instruccion SQL e intenta retornar resultados (via parametros OUT) de haberlos.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiNorlazoWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiNorlazoWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}

/*
 * COM-visible interface, fixed by its GUID, that KNmConce implements by forwarding each call to
 * the same-named operation of a WCF session channel. The implementation casts object parameters to
 * object[] for the service, or replaces DBNull with a one-element array.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmConceBD
{
	[GuidAttribute("BDE50DBE-A6C6-481F-9D56-3B257F3F91E1")]
    [ComVisibleAttribute(true)]
	public interface IKNmConce 
	{
				void Set_Appserver(string host,string port);
		
				int ProgramLogin(object p_data_in,out object p_data_out, out string p_txtError);
		
				int Generic(object pDataIN,out object pDataOUT);
		
				DateTime BuscarFechaServidor();
		
				void ActualizarSalidas(string pStCodProg);
		
				void BuscarPathProgramaArreglo(object pArrPrograma,string pStParams,string pStTipUsua,string pStCodUsua,out object pDataOUT);
		
				int GenerarRMT(object pDataIN);
		
				void AsignaEmpresa(object pDataIN);
		
				int EjecutarSQL(object pDataIN,out object pDataOUT, out string pStError);
		
	}
}

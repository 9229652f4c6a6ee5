// Stand-in for IAppServer of the MIDAS type library (the desktop data-access framework's provider
// interface), which no package registry serves: only the seven members that KNmRpyec implements.
using System.Runtime.InteropServices;

namespace Midas
{
    /// <summary>
    /// Provider calls that a desktop client data set makes on its application server.
    /// </summary>
    [ComVisible(true)]
    public interface IAppServer
    {
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);
        object AS_DataRequest(string ProviderName, object Data);
        object AS_GetProviderNames();
        object AS_GetParams(string ProviderName, ref object OwnerData);
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    }
}

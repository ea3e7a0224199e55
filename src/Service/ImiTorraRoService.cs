using System.ServiceModel;
using System.ServiceModel.Web;

namespace TorraRo.Service
{
    /// <summary>
    /// The local JSON service of the point-of-sale client. commandName comes from the query and
    /// args, a JSON array of strings, from the wrapped body: {"args":"[\"pos\"]"}.
    /// </summary>
    [ServiceContract]
    public interface ImiTorraRoService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ExecuteCommand?commandName={commandName}", ResponseFormat = WebMessageFormat.Json)]
        miTorraRoServiceResponse ExecuteCommand(string commandName, string args);
    }
}

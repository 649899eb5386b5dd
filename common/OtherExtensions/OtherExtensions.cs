using Newtonsoft.Json;

namespace TELTATRO.Common.OtherExtensions;

public static class OtherExtensions
{
    /// <summary>
    /// The message of the innermost exception, the one that names the cause.
    /// </summary>
    public static string GetBestRelevantMessage(this Exception exception) => exception.GetBaseException().Message;

    public static string ToJson(this object obj) => JsonConvert.SerializeObject(obj);
}

/*
 * Holds the push message id and timestamp read from the server's XML reply.
 */
namespace BLLCommon
{
    //服务器返回的推送消息id及时间戳
    public class AppInfoEntity
    {
        public string AppNum { get; set; }
        public string TimeNum { get; set; }
    }
}

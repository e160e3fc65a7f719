/*
 * One push record: a message id, a time and two flags, all kept as strings such as "True" or
 * "False".
 */
namespace BLLCommon
{
    //推送记录（PushAppRecordXML.xml）
    public class PushAPPInfoObject
    {
        public string ID { get; set; }
        public string Time { get; set; }
        public string ispush { get; set; }
        public string IsConnectedWP8 { get; set; }
    }
}

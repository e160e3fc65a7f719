/*
 * Fetches XML text over HTTP and copies element texts into the same-named string properties of a
 * new entity. AppInfoEntity's AppNum and TimeNum, for example, match the elements of the push
 * server's reply.
 */
using System.Net;
using System.Text;
using System.Xml;

namespace DAL
{
    public static class DALHelper
    {
        //HTTP GET，返回XML文本（经由系统代理设置）
        public static string GetXmlData(string url)
        {
            using (WebClient client = new WebClient())
            {
                // The reply is decoded as UTF-8. A failed request raises WebClient's exception to
                // the caller.
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }

        //按同名XML元素填充实体的公共字符串属性
        public static T ParseEntity<T>(string xml) where T : new()
        {
            T entity = new T();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (var property in typeof(T).GetProperties())
            {
                // The search covers the whole document at any depth and only the first match is
                // used. For example, <PushMessage><AppNum>5</AppNum></PushMessage> sets AppNum to
                // "5", and properties with no matching element keep their value.
                XmlNodeList nodes = doc.GetElementsByTagName(property.Name);
                if (property.PropertyType == typeof(string) && nodes.Count > 0)
                {
                    property.SetValue(entity, nodes[0].InnerText);
                }
            }
            return entity;
        }
    }
}

using System.Linq;
using System.Xml.Linq;

namespace PubConsole
{
    /// <summary>
    /// RDLC 报表模板修补: 统一命名空间, 补充字段或报表参数
    /// </summary>
    public static class RdlUtil
    {
        private const string RdlNamespace = "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition";

        /// <summary>
        /// 把模板的默认命名空间改为 2008 报表定义命名空间 (已是则不改)
        /// </summary>
        public static void FixRdlXmlNamespace(string filePath)
        {
            XDocument doc = XDocument.Load(filePath);
            XNamespace ns = RdlNamespace;
            if (doc.Root.Name.Namespace == ns)
                return;
            XNamespace old = doc.Root.Name.Namespace;
            foreach (XElement e in doc.Root.DescendantsAndSelf())
            {
                if (e.Name.Namespace == old)
                    e.Name = ns + e.Name.LocalName;
            }
            doc.Root.Attributes().Where(a => a.IsNamespaceDeclaration && a.Name.LocalName == "xmlns").Remove();
            doc.Save(filePath);
        }

        /// <summary>
        /// 在数据集 dataSetName 的 Fields 中补字段, 或在 ReportParameters 中补参数 (已有则不改)
        /// </summary>
        public static void UpDateClientLocalXml2(string filePath, string section, string dataSetName, string name, string typeName)
        {
            XDocument doc = XDocument.Load(filePath);
            XNamespace ns = doc.Root.Name.Namespace;
            XNamespace rd = "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner";
            if (section == "Fields")
            {
                XElement dataSet = doc.Root.Descendants(ns + "DataSet").FirstOrDefault(d => (string)d.Attribute("Name") == dataSetName);
                XElement fields = dataSet == null ? null : dataSet.Element(ns + "Fields");
                if (fields == null || fields.Elements(ns + "Field").Any(f => (string)f.Attribute("Name") == name))
                    return;
                fields.Add(new XElement(ns + "Field", new XAttribute("Name", name),
                    new XElement(ns + "DataField", name),
                    new XElement(rd + "TypeName", typeName)));
            }
            else
            {
                XElement parms = doc.Root.Element(ns + "ReportParameters");
                if (parms == null)
                {
                    parms = new XElement(ns + "ReportParameters");
                    doc.Root.Add(parms);
                }
                if (parms.Elements(ns + "ReportParameter").Any(p => (string)p.Attribute("Name") == name))
                    return;
                parms.Add(new XElement(ns + "ReportParameter", new XAttribute("Name", name),
                    new XElement(ns + "DataType", typeName),
                    new XElement(ns + "Nullable", "true"),
                    new XElement(ns + "AllowBlank", "true"),
                    new XElement(ns + "Prompt", name)));
            }
            doc.Save(filePath);
        }
    }
}

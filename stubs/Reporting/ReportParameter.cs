// Stand-in for Microsoft.Reporting.WinForms.ReportParameter (report viewer library, not served):
// a named report parameter with its values; PubConsole only holds arrays of them.
using System.Collections.Specialized;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values = new StringCollection();
            Values.Add(value);
        }

        public string Name { get; set; }
        public StringCollection Values { get; private set; }
    }
}

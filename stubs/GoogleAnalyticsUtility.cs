// Stand-in for the analytics service, which is not rebuilt here: it sends nothing and writes each
// call as one line to System.Diagnostics.Trace.
using System.Diagnostics;

namespace GoogleAnalyticsUtility
{
    public class GABase
    {
        public void SendView(string view)
        {
            Trace.WriteLine("GA view: " + view);
        }

        public void SetCustomDimension(int index, string value)
        {
            Trace.WriteLine("GA dimension " + index + ": " + value);
        }

        public void SendEvent(string category, string action, string label, int value)
        {
            Trace.WriteLine("GA event: " + category + ", " + action + ", " + label + ", " + value);
        }
    }
}

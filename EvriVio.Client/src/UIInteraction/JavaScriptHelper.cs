/*
 * Exposes methods to COM callers that forward to handlers set by client code. ConcernChanging and
 * GetConcernState call the two events and pass back their string result. AggregationSharing and
 * AggregationRelease call the Share and Release actions. Each call is skipped when nothing is
 * attached.
 */
using System.Runtime.InteropServices;

namespace EvriVio.Client.UIInteraction
{
    [ComVisible(true)]
    public class JavaScriptHelper
    {
        public delegate string ConcernInit(string id);//初始化

        public delegate string ConcernStateChange(string id);//状态改变

        public event ConcernInit ConcertState = null;
        public event ConcernStateChange ConcernChanged = null;
        public System.Action<string> Share = null;

        public System.Action Release = null;
        public string ConcernChanging(string msg)
        {
            // Copying the event to a local means the handler cannot change between the null check
            // and the call.
            var func = this.ConcernChanged;
            return func == null
                ? null
                : func(msg);
        }
        public void AggregationSharing(string id)
        {
            if (Share != null)
            {
                Share(id);
            }
        }

        public void AggregationRelease()
        {
            if (Release != null)
            {
                Release();
            }
        }
        public string GetConcernState(string id)
        {
            // Returns an empty string when no handler is attached, whereas ConcernChanging returns
            // null in that case.
            string state = "";
            if (this.ConcertState != null)
            { //使用委托之前要进行判断,确保委托不为null
                state = this.ConcertState(id); //委托对象
            }
            return state;
        }

    }
}

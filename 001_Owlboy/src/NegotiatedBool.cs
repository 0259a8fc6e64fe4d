/*
 * A flag that is true while at least one distinct request string is held; duplicate requests count
 * once and cancelling an unknown one does nothing, so each requester must cancel with the same
 * name it used.
 */
using System.Collections.Generic;

namespace Owlboy
{
    public class NegotiatedBool
    {
        readonly private HashSet<string> requesters;

        public NegotiatedBool()
        {
            this.requesters = new HashSet<string>();
        }

        public bool Value => this; 

        public void AddRequest(string request = "default")
        {
            this.requesters.Add(request);
        }

        public void CancelRequest(string request = "default")
        {
            this.requesters.Remove(request);
        }

        public void CancelAllRequests()
        {
            this.requesters.Clear();
        }

        public static implicit operator bool(NegotiatedBool negotiatedBool)
        {
            return negotiatedBool.requesters.Count > 0;
        }

    }
}

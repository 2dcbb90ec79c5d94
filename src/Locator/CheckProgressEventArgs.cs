/*
 * Carries a checked address, its status and content type, the link-to-referrers map and remaining
 * queue count to progress handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;

namespace Locator
{
    public class CheckProgressEventArgs:CancelEventArgs
    {
        public Uri CheckedUri { get; set; }

        public HttpStatusCode Result { get; set; }
       
        public string ContentType{get;set;}
        public Dictionary<string, string> Linqsend { get; set; }
        public int uritoprogress { get; set; }
    }
}

using System.Collections.Generic;

namespace TicketVerification.Common
{
    /// <summary>
    /// One page of a gate's tickets: count is how many this page holds, at most limit.
    /// </summary>
    public class TicketsResult
    {
        public List<LocalTicket> tickets { get; set; }
        public int offset { get; set; }
        public int count { get; set; }
        public int limit { get; set; }
    }
}

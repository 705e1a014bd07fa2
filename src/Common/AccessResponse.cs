/*
 * Holds the service's yes-or-no answer on whether access is allowed.
 */
namespace TicketVerification.Common
{
    public class AccessResponse
    {
        public bool CanAccess { get; set; }
    }
}

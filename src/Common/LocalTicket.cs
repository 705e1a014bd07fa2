using System;
using SQLite;

namespace TicketVerification.Common
{
    /// <summary>
    /// One row of the local ticket base, as the service sends a gate's tickets. PK is
    /// "OId-OtId-VerifyCode", the code printed on the ticket.
    /// </summary>
    public class LocalTicket
    {
        [PrimaryKey]
        public string PK { get; set; }
        public int OId { get; set; }
        public string OStatus { get; set; }
        public int OtId { get; set; }
        public int OtCount { get; set; }
        public DateTime OtCreatedAt { get; set; }
        public string VerifyCode { get; set; }
        public string OiProductName { get; set; }
        public DateTime OiDate { get; set; }
        public TimeSpan? OiTime { get; set; }
        public decimal OiReservationPrice { get; set; }
        public string OicName { get; set; }
        public decimal OicPrice { get; set; }
        public decimal OicParkPrice { get; set; }
        public int OicpValidateDays { get; set; }
        public string OtpStatus { get; set; }
        public DateTime? OtpScannedAt { get; set; }
        public string OtpScannedByName { get; set; }
        public DateTime? OtpDateCanceled { get; set; }
    }
}

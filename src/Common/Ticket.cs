using System;

namespace TicketVerification.Common
{
    /// <summary>
    /// A ticket as the service answers it for a scanned code or a typed number, or as
    /// LocalDataManager builds it from the local base. Status is NEW, USED, CANCELED or INVALID.
    /// </summary>
    public class Ticket
    {
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string VerifyCode { get; set; }
        public string Status { get; set; }
        public string ProductName { get; set; }
        public string ConsumerCategoryName { get; set; }
        public DateTime? Date { get; set; }
        public TimeSpan? Time { get; set; }
        public int Count { get; set; }
        public decimal Price { get; set; }
        public decimal ParkPrice { get; set; }
        public decimal ReservationPrice { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? IssuedAt { get; set; }
        public DateTime? CanceledDate { get; set; }
        public string ScannedByName { get; set; }

        /// <summary>
        /// The whole price of the ticket: the ticket itself, parking and reservation.
        /// </summary>
        public decimal GetPrice()
        {
            return Price + ParkPrice + ReservationPrice;
        }
    }
}

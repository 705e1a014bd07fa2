// Stand-in for the ticket web service that Mt7TicketApi calls: HTTP on 127.0.0.1 only, basic
// authentication, state in memory loaded from a data file of users and each gate's tickets.
// Usage: TicketServer <port> [data file, tickets.json beside the program by default]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TicketServer
{
    /// <summary>
    /// A ticket in the fields of the app's LocalTicket.
    /// </summary>
    public class StoredTicket
    {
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

    public class User
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class Data
    {
        public List<User> Users { get; set; }
        public Dictionary<int, List<StoredTicket>> Gates { get; set; }
    }

    public static class Server
    {
        private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions();

        public static void Main(string[] args)
        {
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "tickets.json");
            var app = Start(int.Parse(args[0]), dataFile);
            Console.WriteLine("Ticket service stand-in at " + app.Urls.First() + " with " + dataFile);
            app.WaitForShutdown();
        }

        /// <summary>
        /// Starts the service on 127.0.0.1; port 0 takes a free one, see the app's Urls.
        /// </summary>
        public static WebApplication Start(int port, string dataFile)
        {
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile));
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            app.MapGet("/ticket/check-access", (HttpRequest request) =>
                Results.Json(new { Response = new { CanAccess = UserOf(request, data) != null } }, s_json));

            app.MapGet("/ticket/verify/{code}/{gate}", (HttpRequest request, string code, int gate) =>
            {
                var parts = code.Split('-', 3);
                return Answer(request, data, gate, t => parts.Length == 3 && t.OId.ToString() == parts[0] && t.OtId.ToString() == parts[1] && t.VerifyCode == parts[2], true);
            });

            app.MapGet("/ticket/get/{number}/{gate}", (HttpRequest request, string number, int gate) =>
                Answer(request, data, gate, t => t.OtId.ToString() == number, false));

            app.MapGet("/ticket/get-tickets/{gate}/{limit}/{offset}", (HttpRequest request, int gate, int limit, int offset) =>
            {
                if (UserOf(request, data) == null)
                {
                    return Results.Unauthorized();
                }
                lock (data)
                {
                    var page = GateTickets(data, gate).Skip(offset).Take(limit).ToList();
                    return Results.Json(new { tickets = page, offset, count = page.Count, limit }, s_json);
                }
            });

            app.Start();
            return app;
        }

        /// <summary>
        /// The ticket with its status now; a NEW one that is verified is then marked USED by the
        /// user who asks.
        /// </summary>
        private static IResult Answer(HttpRequest request, Data data, int gate, Func<StoredTicket, bool> match, bool verify)
        {
            var user = UserOf(request, data);
            if (user == null)
            {
                return Results.Unauthorized();
            }
            lock (data)
            {
                var ticket = GateTickets(data, gate).FirstOrDefault(match);
                if (ticket == null)
                {
                    return Results.NotFound();
                }
                var status = StatusOf(ticket);
                var reply = Results.Json(new
                {
                    Id = ticket.OtId,
                    OrderId = ticket.OId,
                    ticket.VerifyCode,
                    Status = status,
                    ProductName = ticket.OiProductName,
                    ConsumerCategoryName = ticket.OicName,
                    Date = ticket.OiDate,
                    Time = ticket.OiTime,
                    Count = ticket.OtCount,
                    Price = ticket.OicPrice,
                    ParkPrice = ticket.OicParkPrice,
                    ReservationPrice = ticket.OiReservationPrice,
                    CreatedAt = ticket.OtCreatedAt,
                    IssuedAt = ticket.OtpScannedAt,
                    CanceledDate = ticket.OtpDateCanceled,
                    ScannedByName = ticket.OtpScannedByName
                }, s_json);
                if (verify && status == "NEW")
                {
                    ticket.OtpStatus = "USED";
                    ticket.OtpScannedByName = user;
                    ticket.OtpScannedAt = DateTime.Now;
                }
                return reply;
            }
        }

        /// <summary>
        /// NEW, USED, CANCELED when its order is cancelled, INVALID when today is not among its
        /// validate days (the day of the event alone when it has none).
        /// </summary>
        public static string StatusOf(StoredTicket ticket)
        {
            if (ticket.OtpStatus != "NEW")
            {
                return ticket.OtpStatus;
            }
            if (ticket.OStatus == "CANCELED")
            {
                return "CANCELED";
            }
            var first = ticket.OiDate.Date;
            return DateTime.Today >= first && DateTime.Today < first.AddDays(Math.Max(1, ticket.OicpValidateDays)) ? "NEW" : "INVALID";
        }

        private static List<StoredTicket> GateTickets(Data data, int gate)
        {
            List<StoredTicket> tickets;
            return data.Gates.TryGetValue(gate, out tickets) ? tickets : new List<StoredTicket>();
        }

        private static string UserOf(HttpRequest request, Data data)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic "))
            {
                return null;
            }
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
            return pair.Length == 2 && data.Users.Any(u => u.Login == pair[0] && u.Password == pair[1]) ? pair[0] : null;
        }
    }
}

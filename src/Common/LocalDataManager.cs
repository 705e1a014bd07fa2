/*
 * Stores tickets in a SQLite file in a folder under the device's public downloads directory and
 * answers ticket lookups from it when the app works without the server. One lazily created
 * instance fixes the database path. Every method opens its own connection, does its work and
 * closes it, so no connection is held between calls. CreateDatabase sets up an empty ticket table,
 * moving any existing file aside first, and InsertTicket fills it. CheckTicket and GetTicket map a
 * stored row to a Ticket whose status is recomputed from dates on each read. CheckTicket also
 * marks a still-valid ticket as used, so a second scan of the same code reports a status other
 * than NEW.
 */
using Android.OS;
using System;
using System.IO;
using System.Linq;
using SQLite;
using Environment = Android.OS.Environment;

namespace TicketVerification.Common
{
    public sealed class LocalDataManager
    {
        private static volatile LocalDataManager m_instance;
        private static object m_syncRoot = new Object();

        private string m_path;
        private LocalDataManager(string path)
        {
            m_path = path;
        }

        public static LocalDataManager Instance
        {
            get
            {
                if(m_instance == null)
                {
                    lock (m_syncRoot)
                    {
                        if(m_instance == null)
                        {
                            // The folder is created on first access to Instance, before any
                            // database call, so later opens only need the file itself.
                            var downloadsDir = Path.Combine(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath, "dranenia");
                            if(!Directory.Exists(downloadsDir))
                            {
                                Directory.CreateDirectory(downloadsDir);
                            }
                            m_instance = new LocalDataManager(System.IO.Path.Combine(downloadsDir, "dranenia.db"));
                        }
                    }
                }
                return m_instance;
            }
        }

        public bool CheckDbExists()
        {
            try
            {
                // Opening with ReadWrite but without Create fails when the file is missing, which
                // turns a missing database into false. Any other error while opening also reads as
                // false.
                new SQLiteConnection(m_path, SQLiteOpenFlags.ReadWrite, true).Close();
                return true;
            }
            catch 
            {
                return false;
            }
        }

        public void CreateDatabase()
        {
            SQLiteConnection conn = null;
            try
            {
                // An existing database is renamed with the current date and time appended rather
                // than deleted, so earlier scans stay on disk and the new file starts empty.
                if (File.Exists(m_path)) 
                { 
                    var outDir = Path.Combine(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath, "dranenia");
                    var date_file = "dranenia_" + DateTime.Now.ToString("yyyy-MM-dd") + "_" + DateTime.Now.ToString("HH-mm-ss") + ".db";
                    var db_path = Path.Combine(outDir, date_file);
                    File.Move(m_path, db_path);
                }
                // This overload opens with create rights, so it makes the new file at m_path.
                conn = new SQLiteConnection(m_path, true);

                conn.CreateTable<LocalTicket>();

                conn.Close();
            }
            catch (SQLiteException ex)
            {
                try
                {
                    if (conn != null)
                        conn.Close();
                }catch
                {

                }
                throw new ApplicationException("Problem z utworzeniem bazy lokalnej." , ex);
            }
        }

        public void InsertTicket(LocalTicket t)
        {
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(m_path, true);
                conn.Insert(t);
                conn.Close();
            }
            catch (SQLiteException ex)
            {
                // The connection is closed before rethrowing, so a failed insert leaves no open
                // handle on the file.
                if (conn != null)
                    conn.Close();
                throw new ApplicationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Recomputes the status only for a ticket stored as NEW; any other stored status is
        /// returned unchanged.
        /// </summary>
        static string SetStatusForIssue(string ticketStatus, string orderStatus, DateTime date, TimeSpan? time, int validateDays)
        {
            string status = ticketStatus;
            if (status == "NEW")
            {
                // Only an order status of CANCELED reaches this branch, because that value already
                // passes both inequality tests.
                if (orderStatus != "PAYED" && orderStatus != "INUSE" && orderStatus == "CANCELED")
                {
                    status = "CANCELED";
                }
                else
                {
                    // The start time is added before truncating to the date, so it moves the start
                    // day only when it is 24 hours or more.
                    if (time != null)
                    {
                        date = date.Add(time.Value);
                    }
                    date = date.Date;
                    DateTime now = DateTime.Now;
                    // Example with validateDays 2 and ticket day D: the window runs from midnight
                    // on D to midnight starting D+2, both inclusive. A scan on D+1 stays NEW,
                    // while a scan on D+2 at 09:00 becomes INVALID.
                    if (validateDays > 0)
                    {

                        DateTime end = date.AddDays(validateDays).Date;
                        if (!(now >= date && now <= end))
                        {
                            status = "INVALID";
                        }
                    }
                    else if (date.Date != now.Date)
                    {
                        // With zero or negative validateDays, a ticket is valid only on its own
                        // calendar day.
                        status = "INVALID";
                    }
                }
            }
            return status;
        }

        public Ticket CheckTicket(string code)
        {
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(m_path, SQLiteOpenFlags.ReadWrite, true);
                Ticket result = new Ticket();
                // Find looks the code up by LocalTicket's primary key, so the scanned code must
                // match that key exactly. An unknown code returns null rather than throwing.
                var t = conn.Find<LocalTicket>(code);
                if(t == null)
                {
                    conn.Close();
                    return null;
                }

                result.CanceledDate = t.OtpDateCanceled;
                result.ConsumerCategoryName = t.OicName;
                result.Count = t.OtCount;
                result.CreatedAt = t.OtCreatedAt;
                result.Date = t.OiDate;
                result.Id = t.OtId;
                result.IssuedAt = t.OtpScannedAt;
                result.OrderId = t.OId;
                result.ParkPrice = t.OicParkPrice;
                result.Price = t.OicPrice;
                result.ProductName = t.OiProductName;
                result.ReservationPrice = t.OiReservationPrice;
                result.ScannedByName = t.OtpScannedByName;
                result.Time = t.OiTime;
                result.VerifyCode = t.VerifyCode;
                // result is filled before the row changes, so the caller sees the status and the
                // scan fields as they were before this scan.
                result.Status = SetStatusForIssue(t.OtpStatus, t.OStatus, t.OiDate, t.OiTime, t.OicpValidateDays);

                // Only a ticket still NEW after the date checks is marked USED and stamped with
                // the signed-in user's name and the current time. INVALID and CANCELED rows are
                // left untouched.
                if(result.Status == "NEW")
                {
                    t.OtpStatus = "USED";
                    t.OtpScannedByName = AppStatus.Instance.GetCredential().getUser();
                    t.OtpScannedAt = DateTime.Now;
                    conn.Update(t);
                }

                conn.Close();

                return result;
            }
            catch (SQLiteException ex)
            {
                try
                {
                    if (conn != null)
                        conn.Close();
                }catch
                {

                }
                // The SQLite message is kept, but the exception becomes an ApplicationException,
                // which callers catch as a general Exception.
                throw new ApplicationException(ex.Message, ex);
            }
        }

        public Ticket GetTicket(string id)
        {
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(m_path, SQLiteOpenFlags.ReadWrite, true);
                Ticket result = new Ticket();
                // Unlike CheckTicket, this matches on OtId rather than the primary key and never
                // writes back, so looking a ticket up by number does not consume it.
                var t = (from s in conn.Table<LocalTicket>() where s.OtId.Equals(id) select s).FirstOrDefault();
                if (t == null)
                {
                    conn.Close();
                    return null;
                }

                result.CanceledDate = t.OtpDateCanceled;
                result.ConsumerCategoryName = t.OicName;
                result.Count = t.OtCount;
                result.CreatedAt = t.OtCreatedAt;
                result.Date = t.OiDate;
                result.Id = t.OtId;
                result.IssuedAt = t.OtpScannedAt;
                result.OrderId = t.OId;
                result.ParkPrice = t.OicParkPrice;
                result.Price = t.OicPrice;
                result.ProductName = t.OiProductName;
                result.ReservationPrice = t.OiReservationPrice;
                result.ScannedByName = t.OtpScannedByName;
                result.Time = t.OiTime;
                result.VerifyCode = t.VerifyCode;
                result.Status = SetStatusForIssue(t.OtpStatus, t.OStatus, t.OiDate, t.OiTime, t.OicpValidateDays);

                conn.Close();

                return result;
            }
            catch (SQLiteException ex)
            {
                try
                {
                    if (conn != null)
                        conn.Close();
                }
                catch
                {

                }
                throw new ApplicationException(ex.Message, ex);
            }
        }
    }
}

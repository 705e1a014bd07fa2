namespace TicketVerification
{
    /// <summary>
    /// The colour of TicketActivity's status label.
    /// </summary>
    public enum LabelStatuses
    {
        INFO,
        WARNING,
        OK,
        ERROR
    }
}

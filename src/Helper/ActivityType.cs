namespace Jalredex.TicketingSystem.API.Helper
{
    /// <summary>
    /// Activity type ids written with audit rows.
    /// </summary>
    public enum ActivityType : byte
    {
        ContactUpdate = 1
    }
}

namespace VMWareClient
{
    /// <summary>
    /// Stale means logged in, but more than 30 minutes have passed since the last call to the host.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connected,
        Authenticated,
        Stale
    }
}

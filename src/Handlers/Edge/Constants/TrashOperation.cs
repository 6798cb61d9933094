namespace GALLANIX.WebServer.Handlers.Edge.Constants
{
    /// <summary>
    /// What a trash operation does: removes items for good, empties the trash, or recovers items.
    /// </summary>
    public enum TrashOperation
    {
        Delete,
        Empty,
        Undelete
    }
}

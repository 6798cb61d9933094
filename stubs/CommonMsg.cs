// Stand-in for the maker's common messages (CommonMsg): the operation types of index updates.
namespace CommonMsg
{
    public enum OperationType
    {
        Add,
        Modify,
        Delete
    }
}

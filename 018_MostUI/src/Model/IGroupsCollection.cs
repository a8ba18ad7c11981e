namespace Most.UI.Model
{
    /// <summary>
    /// Modifications grouped for display: Count groups holding TotalCount modifications.
    /// </summary>
    public interface IGroupsCollection
    {
        int Count { get; }
        long TotalCount { get; }
    }
}

/// <summary>
/// Reports, for a caller-supplied context, whether this node can be walked.
/// </summary>
public interface IPathNode<TUserContext>
{
    bool IsWalkable(TUserContext inContext);
}

/// <summary>
/// Reads and writes a single next-node id, kept as a string.
/// </summary>
public interface IHaveSingleNextNode {
    void SetNextNodeId(string nodeId);
    string GetNextNodeId();
}

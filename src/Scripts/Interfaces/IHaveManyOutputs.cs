/*
 * Lets a node expose several outputs, each holding its own next-node id.
 */
using System.Collections.Generic;

public interface IHaveManyOutputs {
    List<IHaveSingleNextNode> GetOutputs();
}

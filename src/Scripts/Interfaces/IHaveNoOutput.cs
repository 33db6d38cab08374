/// A node that hands over by itself and has no next node.
public interface IHaveNoOutput {
}

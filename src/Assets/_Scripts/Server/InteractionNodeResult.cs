/// <summary>
/// What an interaction node tells the chain that runs it.
/// </summary>
public class InteractionNodeResult
{
    public bool ShouldCancelChain;
}

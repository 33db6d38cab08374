/*
 * Base for interaction steps; each step runs as an IEnumerator and may cancel the chain through
 * its result.
 */
using System;
using System.Collections;
using Mirror;

[Serializable]
public abstract class InteractionNode
{
    public abstract IEnumerator Execute(NetworkIdentity player, InteractionNodeResult result);
}

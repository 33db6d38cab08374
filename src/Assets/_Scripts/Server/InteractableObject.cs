using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class InteractableObject : NetworkBehaviour
{
    [SerializeReference] public List<InteractionNode> nodes = new();
}

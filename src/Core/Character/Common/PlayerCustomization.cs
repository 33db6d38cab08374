/*
 * Displays the synced characterName on an optional text mesh whenever the hook reports a new
 * value.
 */
using Mirror;
using TMPro;

public class PlayerCustomization : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnNameChanged))]
    public string characterName;

    [UnityEngine.SerializeField]
    private TextMeshPro nameTextMesh;

    private void OnNameChanged(string oldName, string newName)
    {
        if (nameTextMesh != null)
        {
            nameTextMesh.text = newName;
        }
    }
}

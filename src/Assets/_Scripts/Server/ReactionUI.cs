/*
 * The client-side reaction prompt, kept as one instance across scene loads; a new instance
 * destroys the older one. ShowPrompt shows the prompt and waits each frame for X. When X is
 * pressed, it hides the prompt and sends CmdReact through the local player. HidePrompt stops that
 * wait, so a late key press is not sent.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class ReactionUI : MonoBehaviour
{
    public static ReactionUI Instance;
    public GameObject promptObject;

    private Coroutine activeReactCoroutine;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void ShowPrompt()
    {
        promptObject.SetActive(true);
        // Restarting the wait keeps two coroutines from each sending CmdReact.
        if (activeReactCoroutine != null)
        {
            StopCoroutine(activeReactCoroutine);
        }
        activeReactCoroutine = StartCoroutine(HideAfterInput());
    }

    internal void HidePrompt()
    {
        promptObject.SetActive(false);
        if (activeReactCoroutine != null)
        {
            StopCoroutine(activeReactCoroutine);
            activeReactCoroutine = null;
        }
    }

    IEnumerator HideAfterInput()
    {
        while (!Input.GetKeyDown(KeyCode.X))
        {
            yield return null;
        }
        promptObject.SetActive(false);
        NetworkClient.localPlayer.GetComponent<PlayerInteractServerHandler>().CmdReact();
    }

}

/*
 * Shows dialogs[id] on a panel and sets the world's dialogMode, which stops
 * WorldBehaviour.Update's fire handling until OK hides the panel and clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogManager : MonoBehaviour
{
    public GameObject panel;
    public Text text;
    public Button button;
    // Indexed by dialog id.
    public string[] dialogs;

    // The object that opened the dialog.
    public GameObject onEndDialogLine;

    void Awake()
    {
        button.onClick.AddListener(() =>
        {
            panel.SetActive(false);
            Main.behaviour.worldBehaviour.dialogMode = false;
        });
    }

    public void ShowDialog(int id)
    {
        // id must be an index into dialogs.
        text.text = dialogs[id];
        panel.SetActive(true);
        Main.behaviour.worldBehaviour.dialogMode = true;
    }
}

/*
 * One button in a stage's level list. Init stores the level id and world level and makes a click
 * start that level. DrawResult builds a result widget of filled and empty items, and StartLevel
 * writes the selection into Main.currentChar before handing the world level to
 * worldBehaviour.Init.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelBehaviour : MonoBehaviour
{
    public Text caption;
    public Button button;
    public Image image;
    public Image locker;
    public ResultBehaviour resultPrefab;
    private ResultBehaviour resultBehaviour;
    private WorldLevelBehaviour worldLevelBehaviour;
    private int id;
    /// <summary>
    /// -1 means nothing drawn yet, so the first DrawResult always builds items, even for 0;
    /// StartLevel passes it on as the last result.
    /// </summary>
    int result = -1;
    List<GameObject> resultItems;

    public void Init(WorldLevelBehaviour worldLevelBehaviour, int id)
    {
        this.id = id;

        this.worldLevelBehaviour = worldLevelBehaviour;

        // Each Init call adds another listener.
        button.onClick.AddListener(() => { StartLevel(); });
    }

    public void Lock()
    {
        caption.gameObject.SetActive(false);
        button.interactable = false;
        image.gameObject.SetActive(false);
        locker.gameObject.SetActive(true);
    }

    public void UnLock()
    {
        caption.gameObject.SetActive(true);
        button.interactable = true;
        image.gameObject.SetActive(true);
        locker.gameObject.SetActive(false);
    }


    public void DrawResult(int result, int count = 3)
    {
        GameObject go;
        // The widget is created and initialised with the first result only; later calls reuse it.
        if (resultBehaviour == null)
        {
            go = (GameObject)Instantiate(resultPrefab.gameObject);
            go.transform.SetParent(transform, false);
            resultBehaviour = go.GetComponent<ResultBehaviour>();
            resultBehaviour.Init(result);
        }
        else
        {
            go = resultBehaviour.gameObject;
        }
        
        // Items are rebuilt only when the result changes; e.g. DrawResult(2) makes 2 filled items
        // and 1 background, and a second DrawResult(2) does nothing.
        if (this.result != result)
        {
            if (resultItems != null)
            {
                foreach (var i in resultItems)
                {
                    // DestroyImmediate takes the old items out of the widget at once, before the
                    // new ones are added.
                    DestroyImmediate(i);
                }
            }
            

            resultItems = new List<GameObject>();
            // A result above count makes only filled items; a negative one makes only the count
            // backgrounds.
            for (int i = 0; i < result; i++)
            {
                var g = (GameObject)Instantiate(resultPrefab.itemPrefab);
                g.transform.SetParent(go.transform, false);
                resultItems.Add(g);
            }
            for (int i = result; i < count; i++)
            {
                var g = (GameObject)Instantiate(resultPrefab.itemBackgroundPrefab);
                g.transform.SetParent(go.transform, false);
                resultItems.Add(g);
            }
            this.result = result;
        }
    }

    void StartLevel()
    {
        Main.behaviour.soundManager.button.Play();
        Main.currentChar.selectedLevel = id;
        Main.currentChar.selectedLevelLastResult = result;
        Main.behaviour.stageSlider.levelsSlider.gameObject.SetActive(false);
        Main.behaviour.worldBehaviour.Init(worldLevelBehaviour);
    }

    
}

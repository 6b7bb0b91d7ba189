/*
 * UI button handlers that show or hide the journal panel; opening also calls Refresh on the
 * assigned CollectibleJournal each time.
 */
using UnityEngine;

public class JournalOpenButton : MonoBehaviour
{
    [SerializeField] private GameObject journalPanel;
    [SerializeField] private CollectibleJournal journal;

    public void OpenJournal()
    {
        if (journalPanel != null)
            journalPanel.SetActive(true);

        if (journal != null)
            journal.Refresh();
    }

    public void CloseJournal()
    {
        if (journalPanel != null)
            journalPanel.SetActive(false);
    }
}

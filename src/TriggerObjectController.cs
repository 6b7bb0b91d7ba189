/*
 * Turns sets of objects on and off when the player crosses this trigger. activateOnTriggerEnter
 * chooses whether this happens on entry or on exit, and triggered together with oneTime limits it
 * to a single run.
 */
using UnityEngine;

public class TriggerObjectController : MonoBehaviour
{
    [Header("Объекты для управления")]
    [SerializeField] private GameObject[] objectsToActivate;
    [SerializeField] private GameObject[] objectsToDeactivate;

    [Header("Настройки")]
    [SerializeField] private bool oneTime = true;
    [SerializeField] private bool activateOnTriggerEnter = true;

    private bool triggered = false;

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        if (oneTime && triggered) return;
        if (!activateOnTriggerEnter) return;
        triggered = true;
        ExecuteAction();
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        if (oneTime && triggered) return;
        // Exit acts only in exit mode, mirroring the check on entry.
        if (activateOnTriggerEnter) return;
        triggered = true;
        ExecuteAction();
    }

    void ExecuteAction()
    {
        // Включаем объекты
        foreach (GameObject obj in objectsToActivate)
        {
            // Activation runs before deactivation, so an object listed in both arrays ends up
            // inactive. Null entries are skipped.
            if (obj != null)
                obj.SetActive(true);
        }

        // Выключаем объекты
        foreach (GameObject obj in objectsToDeactivate)
        {
            if (obj != null)
                obj.SetActive(false);
        }

        Debug.Log("TriggerObjectController: выполнено управление объектами.");
    }
}

/*
 * Switches the parents' bedroom objects on or off together. Start applies the current
 * GameState.HasCompletedNursery, and NurseryPanicController calls SetParentsRoomActive(true) when
 * its sequence ends.
 */
using UnityEngine;

public class ParentsRoomActivator : MonoBehaviour
{
    [Header("Объекты спальни (изначально выключены)")]
    [SerializeField] private GameObject audioLureParents;
    [SerializeField] private GameObject memoryTriggerParents;
    [SerializeField] private GameObject ghostParents;  // триггер призрака спальни
    [SerializeField] private GameObject parentsRoomGeo;

    private void Start()
    {
        SetParentsRoomActive(GameState.HasCompletedNursery);
    }

    // Вызывается NurseryPanicController
    public void SetParentsRoomActive(bool active)
    {
        // Each reference is optional; null ones are skipped and the rest still change.
        if (audioLureParents != null) audioLureParents.SetActive(active);
        if (memoryTriggerParents != null) memoryTriggerParents.SetActive(active);
        if (ghostParents != null) ghostParents.SetActive(active);  // триггер призрака спальни
        if (parentsRoomGeo != null) parentsRoomGeo.SetActive(active);
        Debug.Log($"Спальня родителей {(active ? "активна" : "скрыта")}");
    }

}

/*
 * Drives the gate sequence from JourneyController events. Stopping at a gate shows the door.
 * Unlocking flies that gate's gems in, schedules the door opening at 5 s and hides everything at 7
 * s. Handlers are subscribed in Start and removed in OnDestroy. The gate, its effects and the gem
 * holder are all placed at one shared pose so they line up, and the gate starts hidden.
 */
using UnityEngine;

public class GateActionsController : MonoBehaviour {

    [SerializeField] GameObject gateGameObject;
    [SerializeField] GemsController gemController;
    [SerializeField] Animator _animator;

    [SerializeField] GateGemFillEfect[] keySlots;

    [SerializeField] Transform[] fillPaths;

    [SerializeField] GateGFX gateGFX;
    [SerializeField] AudioSource openDoorSFX;
    // Use this for initialization
    void Start () {

        JourneyController.StoppedAtGate +=ShowDoor;
        JourneyController.GateUnlocked +=OpenDoor;

        JourneyController.RunGateDemo +=TestDoorActions;

        SetPosition();

        gateGameObject.SetActive(false);
    }

    void OnDestroy () {
        JourneyController.StoppedAtGate -=ShowDoor;
        JourneyController.GateUnlocked -=OpenDoor;

        JourneyController.RunGateDemo -=TestDoorActions;
    }

    private void SetPosition()
    {
        // Uses the same pose as GateController.SetPosition; all three objects get it so their
        // visuals coincide.
        Vector3 newPosition = new Vector3(0f,-5.1f, 10.5f);
        Quaternion rotation = Quaternion.Euler(0f, 180f, 0f);
        gateGameObject.transform.position = newPosition;
        gateGameObject.transform.rotation = rotation;

        gateGFX.transform.position = newPosition;
        gateGFX.transform.rotation = rotation;

        gemController.transform.position = newPosition;
        gemController.transform.rotation = rotation;
    }

    public void ShowDoor()
    {
        gateGameObject.SetActive(true);
    }

    /// <summary>
    /// The gate argument is not used; any gate shows the same door.
    /// </summary>
    public void ShowDoor(Gate gate)
    {
        ShowDoor();
    }

    private void HideDoor()
    {
        gateGameObject.gameObject.SetActive(false);
        gemController.HideAllGems();
    }

    /// <summary>
    /// Sets the Open animator parameter, plays the door sound and starts GateGFX's timed sparkle
    /// and plane chain.
    /// </summary>
    public void OpenDoor()
    {
        _animator.SetBool("Open", true);
        openDoorSFX.Play();
        gateGFX.PlayGFXSequence();
    }

    public void OpenDoor(Gate gate)
    {
        // Both AlienCity gates move the red and yellow gems together. A gate not listed moves no
        // gem but still opens and hides on the same timers.
        switch(gate)
        {
            case Gate.IceWorld:
                gemController.PlayGemMovement(Gem.GemId.blue);
                break;
            case Gate.FruitForest:
                gemController.PlayGemMovement(Gem.GemId.orange);
                break;
            case Gate.DinoBeach:
                gemController.PlayGemMovement(Gem.GemId.green);
                break;
            case Gate.AlienCity1:
            case Gate.AlienCity2:
                gemController.PlayGemMovement(Gem.GemId.red);
                gemController.PlayGemMovement(Gem.GemId.yellow);
                break;
        }     

        // The delays leave time for gem movement before the door opens. Hiding 2 s later also
        // resets every gem through HideAllGems.
        Invoke("OpenDoor",5f);
        Invoke("HideDoor",7f);
    }

    public void ShowGemFillEffect(int keyIndex)
    {
        // Out-of-range indices, including negatives, are ignored.
        if(keyIndex > -1 && keyIndex < keySlots.Length)
        {
            keySlots[keyIndex].StartAnimation();
        }
    }

    /// <summary>
    /// Demo run: GemsController releases one gem every 2 s, the last at 10 s, so the door opens 4 s
    /// after that.
    /// </summary>
    public void TestDoorActions()
    {
        ShowDoor();
        gemController.TestAllGems();
        Invoke("OpenDoor",14f);
        Invoke("HideDoor",16f);
    }
}

/*
 * Holds the text label that ETABalloonView fills in.
 */
using UnityEngine;
using UnityEngine.UI;

public class ETABalloon : MonoBehaviour
{
    public Text Label;
}

/*
 * Serializable data for one friend row: picture, name and whether the friend is in the pod.
 */
using System;
using UnityEngine;

[Serializable]
public class Friend
{
    public Sprite PlayerSprite;

    public bool InPod;

    public string Name;
}

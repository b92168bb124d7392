/*
 * Holds per-item unlock data and scene references; it has fields only and no behaviour.
 */
using UnityEngine;

public class UnlockableObject : MonoBehaviour
{
    public int objectPrice;
    public int objectIndex;
    public bool isUnlocked;
    public Animator animator;
    public GameObject priceTab;
    public GameObject lockMask;
    public GameObject wheelMask;
    public ParticleSystem particles;
}

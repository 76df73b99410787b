/*
 * Empty component: its constructor and Start do nothing.
 */
using UnityEngine;

public class Panel_Init : MonoBehaviour
{
    public Panel_Init()
    {
    }

    void Start()
    {
    }
}

/*
 * Holds one shared static debug flag that starts as false.
 */
using UnityEngine;

public class Variables
{
    public static bool m_IsDebug = false;

}

/*
 * Serializable message naming a target device, a command and a parameter.
 */
using System;
using UnityEngine;

[Serializable]
public class DeviceCommand
{
    public string device;
    public string command;
    public string param;
}
